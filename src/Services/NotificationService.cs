/*
 * Schedules daily reading notifications for up to maxNumber consecutive days, each at a fixed time
 * of day. SetNewNotificationsDefaultAsync clears every pending notification, then reschedules only
 * if the stored status setting is on, using the stored time. Each day's text comes from the first
 * calendar entry for that date, ordered by product title, with HTML tags removed. Errors from the
 * database or the notification platform are swallowed.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using DalneNia.DepServiceInterfaces;
using System.Text.RegularExpressions;

namespace DalneNia.Services
{
    public static class NotificationService
    {
        /// <summary>
        /// Number of consecutive days scheduled per run, counting days that have no entries.
        /// </summary>
        public static int maxNumber = 15;

        public static async Task SetNewNotificationsAsync(TimeSpan timeSpan)
        {
            DateTime now = DateTime.Now;
            DateTime dateStart = new DateTime(now.Year, now.Month, now.Day);
            dateStart = dateStart.Add(timeSpan);

            // If today's time has already passed, scheduling starts tomorrow: at 09:30 with a
            // setting of 08:00, dateStart becomes tomorrow at 08:00.
            if (now.CompareTo(dateStart) > 0)
            {
                dateStart = dateStart.AddDays(1);
            }


            try
            {
                for (int i = 0; i < maxNumber; i++)
                {
                    List<Models.CalendarDay> calendarDayList = await App.Database.GetCalendarDaysAndChildrenWhereDateWithYearAsync(dateStart);
                    var calendarDays = calendarDayList.OrderBy(cal => cal.calendar.product.title);
                    // The notification id is the day of the year, so 1 February gives 32.
                    int notificationId = dateStart.DayOfYear;

                    if (calendarDays != null && calendarDays.Any())
                    {
                        Models.CalendarDay calFirst = calendarDays.First();
                        // Header Text
                        String title = calFirst.calendar.product.title;
                        if (calFirst.title != null)
                        {
                            // The non-greedy pattern strips each tag on its own, so "<b>Tag</b> 3"
                            // becomes "Tag 3".
                            title += " - " + Regex.Replace(calFirst.title, "<.*?>", String.Empty).Trim();
                        }
                        else
                        {
                            title += " - Heute";
                        }

                        // Main Text
                        String text = Regex.Replace(calFirst.text ?? String.Empty, "<.*?>", " ").Trim();
                        DependencyService.Get<ILocalNotification>().Show(title, text, "Tägliche Lese", dateStart, notificationId);
                    }
                    // The date advances even when a day has no entries, so empty days still count
                    // toward maxNumber.
                    dateStart = dateStart.AddDays(1);
                }
            }
            catch (Exception ex)
            {
            }
        }


        public static async Task SetNewNotificationsDefaultAsync()
        {
            Boolean status = Preferences.Get(Constants.Sett_NotificStatus, true);
            // Runs before the status check, so turning notifications off also removes those
            // already scheduled.
            DeleteAll();

            if (status)
            {
                // The stored value must be a TimeSpan string such as "08:00:00", which is also the
                // default.
                TimeSpan timeSpan = TimeSpan.Parse(Preferences.Get(Constants.Sett_NotificTime, "08:00:00"));
                await SetNewNotificationsAsync(timeSpan);
            }
        }

        public static void DeleteAll()
        {
            try
            {
                DependencyService.Get<ILocalNotification>().DeleteAll();
            }
            catch (Exception ex)
            {
            }

        }


    }
}
