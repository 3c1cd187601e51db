/*
 * Schedules notifications by time and id, clears them all, or shows a toast.
 */
using System;

namespace DalneNia.DepServiceInterfaces
{
    public interface ILocalNotification
    {
        void Show(string title, string body, string subtitle, DateTime fireDate, int id);
        void DeleteAll();
        void ShowToast(string text);
    }
}
