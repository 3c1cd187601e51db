/*
 * Handles the daily update alarm set by MainActivity: each broadcast starts
 * UpdateService.UpdateAll with a result notification requested.
 */
using System;
using DalneNia.Services;
using Android.Content;

namespace DalneNia.Droid.BroadcastReceivers
{
    [BroadcastReceiver(Enabled = true, Exported = false)]
    public class CalendarUpdateReceiver : BroadcastReceiver
    {
        public override async void OnReceive(Context context, Intent intent)
        {
            UpdateService service = new UpdateService();
            await service.UpdateAll(showResultNotification: true);
        }
    }
}
