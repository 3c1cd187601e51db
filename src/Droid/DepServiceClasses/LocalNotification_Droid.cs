/*
 * Android implementation of ILocalNotification, registered in MainActivity. Show posts nothing
 * itself: it packs the data into an explicit intent for NotificationReceiver and sets a wake-up
 * alarm for it, so the receiver builds the notification at fire time. DeleteAll clears shown
 * notifications and those alarms. The channel the receiver posts to is created in the constructor.
 */
using System;
using DalneNia.Droid.BroadcastReceivers;
using DalneNia.DepServiceInterfaces;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using Java.Util;

namespace DalneNia.Droid.DepServiceClasses
{
    public class LocalNotification_Droid : ILocalNotification
    {
        /// <summary>
        /// Sent with every scheduled intent, so NotificationReceiver posts to the channel created
        /// here.
        /// </summary>
        public static string default_channel_id = "1";

        public static string default_channel_name = "Tägliche Lese";

        public LocalNotification_Droid()
        {
            CreateNotificationChannel();
        }

        private void CreateNotificationChannel()
        {
            if ((int)Build.VERSION.SdkInt < 26)
            {
                return;
            }
            // Constructed with Default importance, but the initializer then sets High. Creating
            // the same id again on a later construction adds no second channel.
            NotificationChannel notificationChannel = new NotificationChannel(default_channel_id, default_channel_name, NotificationImportance.Default)
            {
                Description = default_channel_name,
                Importance = NotificationImportance.High,
                LockscreenVisibility = NotificationVisibility.Public,
                LightColor = Color.ParseColor("#2196F3")
            };
            using (NotificationManager notificationManager = (NotificationManager)Android.App.Application.Context.GetSystemService("notification"))
            {
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }

        public void Show(string title, string body, string subtitle, DateTime fireDate, int id)
        {
            using (Intent intent = new Intent(Android.App.Application.Context, typeof(NotificationReceiver)))
            {
                intent.PutExtra("title", title);
                intent.PutExtra("body", body);
                intent.PutExtra("subtitle", subtitle);
                intent.PutExtra("id", id);
                intent.PutExtra("channel", default_channel_id);
                // The id is the request code, so a later Show with the same id matches this
                // PendingIntent: UpdateCurrent replaces its extras and the new alarm replaces the
                // pending one.
                PendingIntent pendingIntent = PendingIntent.GetBroadcast(Android.App.Application.Context, id, intent, PendingIntentFlags.UpdateCurrent);
                // Below API 19 Set fires at the exact time; from API 19 on Set may be deferred, so
                // a window is given instead.
                if ((int)Build.VERSION.SdkInt < 19)
                {
                    using (AlarmManager alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService("alarm"))
                    {
                        alarmManager.Set(AlarmType.RtcWakeup, GetJavaMilliseconds(fireDate), pendingIntent);
                        return;
                    }
                }
                using (AlarmManager alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService("alarm"))
                {
                    // Fires between fireDate and 30 seconds later, waking the device if it is
                    // asleep.
                    alarmManager.SetWindow(AlarmType.RtcWakeup, GetJavaMilliseconds(fireDate), 30000L, pendingIntent);
                }
            }
        }

        public void DeleteAll()
        {
            ((NotificationManager)Android.App.Application.Context.GetSystemService("notification")).CancelAll();
            // The pending reminders' alarms, whose request codes are the days of the year, are cancelled too.
            using (Intent intent = new Intent(Android.App.Application.Context, typeof(NotificationReceiver)))
            using (AlarmManager alarmManager = (AlarmManager)Android.App.Application.Context.GetSystemService("alarm"))
            {
                for (int id = 1; id <= 366; id++)
                {
                    // Intent matching ignores extras, so this bare intent with the same target and
                    // request code finds each alarm set by Show.
                    alarmManager.Cancel(PendingIntent.GetBroadcast(Android.App.Application.Context, id, intent, PendingIntentFlags.UpdateCurrent));
                }
            }
        }

        public void ShowToast(string text)
        {
            Toast.MakeText(Android.App.Application.Context, text, ToastLength.Long).Show();
        }

        private long GetJavaMilliseconds(DateTime dateTime)
        {
            // The DateTime's fields are read as wall-clock time in the device's default zone; its
            // Kind is ignored.
            using (Calendar calendar = Calendar.Instance)
            {
                calendar.Set(CalendarField.Year, dateTime.Year);
                // Java months count from zero, so March (3) becomes 2.
                calendar.Set(CalendarField.Month, dateTime.Month - 1);
                calendar.Set(CalendarField.Date, dateTime.Day);
                calendar.Set(CalendarField.HourOfDay, dateTime.Hour);
                calendar.Set(CalendarField.Minute, dateTime.Minute);
                calendar.Set(CalendarField.Second, dateTime.Second);
                // The millisecond field is not set and keeps the value of the current moment, so
                // the result can be up to 999 ms past the whole second.
                return calendar.TimeInMillis;
            }
        }
    }
}
