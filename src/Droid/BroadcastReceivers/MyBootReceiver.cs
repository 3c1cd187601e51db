/*
 * Runs after a reboot or a system clock change and starts
 * NotificationService.SetNewNotificationsDefaultAsync without awaiting it; the discard drops the
 * returned task.
 */
using DalneNia.Services;
using Android.App;
using Android.Content;

namespace DalneNia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = true)]
    [IntentFilter(new[] { Intent.ActionBootCompleted, "android.intent.action.TIME_SET" })]
    public class MyBootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            _ = NotificationService.SetNewNotificationsDefaultAsync();
        }
    }
}
