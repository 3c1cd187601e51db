/*
 * Turns a fired reminder alarm into a visible notification. The title, body, subtitle, id and
 * channel arrive as extras on the intent that LocalNotification_Droid.Show schedules. The id
 * serves both as the request code of the tap intent that opens MainActivity and as the
 * notification id. From API 26 on it posts a channel-bound notification with expandable text;
 * older systems get a compat notification without that style.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace DalneNia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class NotificationReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string title = intent.GetStringExtra("title");
            string body = intent.GetStringExtra("body");
            string subtitle = intent.GetStringExtra("subtitle");
            int id = intent.GetIntExtra("id", 0);
            string channel = intent.GetStringExtra("channel");
            Intent mainIntent = new Intent(context, typeof(MainActivity));
            mainIntent.SetAction("nothing");
            // Using the id as the request code keeps one tap intent per notification; with
            // UpdateCurrent a repeated id reuses and refreshes the existing one.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, id, mainIntent, PendingIntentFlags.UpdateCurrent);
            // Notification channels exist from API 26, so only this branch ties the notification
            // to the channel id. The big-text style shows the full body when expanded, with the
            // subtitle as the summary line.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                Notification.BigTextStyle bigTextStyle = new Notification.BigTextStyle();
                bigTextStyle.BigText(body);
                bigTextStyle.SetSummaryText(subtitle);
                Notification.Builder builder = new Notification.Builder(Android.App.Application.Context, channel).SetContentTitle(title).SetContentText(body).SetSmallIcon(Resource.Drawable.calendar_notification_icon)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon))
                .SetStyle(bigTextStyle)
                .SetColor(Color.ParseColor("#2196F3"))
                .SetAutoCancel(true);
                builder.SetContentIntent(pendingIntent);
                Notification notification = builder.Build();
                NotificationManager notificationManager = NotificationManager.FromContext(context);
                // Posting with an id that is already shown replaces that notification instead of
                // adding another.
                notificationManager.Notify(id, notification);
            }
            else
            {
                global::AndroidX.Core.App.NotificationCompat.Builder compatBuilder = new global::AndroidX.Core.App.NotificationCompat.Builder(Android.App.Application.Context, channel).SetContentTitle(title).SetContentText(body).SetSmallIcon(Resource.Drawable.calendar_notification_icon).SetColor(Color.ParseColor("#2196F3"))
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon))
                .SetAutoCancel(true);
                compatBuilder.SetContentIntent(pendingIntent);
                Notification compatNotification = compatBuilder.Build();
                NotificationManager compatNotificationManager = NotificationManager.FromContext(context);
                compatNotificationManager.Notify(id, compatNotification);
            }
        }
    }
}
