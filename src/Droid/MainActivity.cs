/*
 * Starts the app in two steps: a splash activity shows the splash theme and hands over to
 * MainActivity. MainActivity sets up Xamarin.Forms, registers the Android notification service,
 * schedules the daily calendar update alarm and loads the shared App.
 */
using System;
using Android.App;
using Android.OS;
using Android.Content;
using DalneNia.DepServiceInterfaces;
using DalneNia.Droid.BroadcastReceivers;
using DalneNia.Droid.DepServiceClasses;

namespace DalneNia.Droid
{
    [Activity(Theme = "@style/Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(typeof(MainActivity));
            // With NoHistory and Finish the splash leaves the back stack, so Back does not return
            // to it.
            Finish();
        }
    }

    [Activity(Label = "BRAVOBEX Kalender", Icon = "@drawable/icon")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Forms is initialised before any other Forms call in this method.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            global::Xamarin.Forms.DependencyService.Register<ILocalNotification, LocalNotification_Droid>();
            ScheduleCalendarUpdate();
            LoadApplication(new App());
        }

        /// <summary>
        /// Lets CalendarUpdateReceiver look for new calendars once a day. The request code and
        /// target stay the same, so each start replaces the earlier alarm.
        /// </summary>
        private void ScheduleCalendarUpdate()
        {
            var pendingIntent = PendingIntent.GetBroadcast(this, 0, new Intent(this, typeof(CalendarUpdateReceiver)), PendingIntentFlags.UpdateCurrent);
            var alarmManager = (AlarmManager)GetSystemService("alarm");
            // The first run is one day (IntervalDay, 86,400,000 ms) after now, then roughly daily;
            // being inexact, the system may shift each run.
            alarmManager.SetInexactRepeating(AlarmType.RtcWakeup, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + AlarmManager.IntervalDay, AlarmManager.IntervalDay, pendingIntent);
        }
    }
}
