/*
 * Brings locally stored calendars in line with the online catalogue. UpdateAll runs one pass and,
 * on request, schedules a local notification when it found calendars not stored yet. For each
 * online calendar the pass either replaces a purchased calendar's days when the online version is
 * newer, or only stores the calendar record. It reports true when any online calendar had no local
 * counterpart.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using System;
using DalneNia.Models;
using System.Linq;
using DalneNia.DepServiceInterfaces;
using SQLiteNetExtensions.Attributes;

namespace DalneNia.Services
{
    public class UpdateService
    {
            /// <summary>
            /// Resolved once in the constructor, which registers OnlineDataStore first if no
            /// IDataStore is registered yet, so later instances reuse that registration.
            /// </summary>
            IDataStore DataStore;
            readonly static string infoTitle = "Jetzt installieren und offline lesen";
            readonly static string infoBody = "In deiner Kalenderübersicht sind ab sofort neue Kalender verfügbar!";
            readonly static string infoSubtitle = "Neue Kalender verfügbar";
            /// <summary>
            /// Fixed id passed with every new-calendars notification.
            /// </summary>
            readonly static int infoId = 500;


            public UpdateService()
            {
                if (DependencyService.Get<IDataStore>() == null)
                {
                    DependencyService.Register<OnlineDataStore>();
                }
                DataStore = DependencyService.Get<IDataStore>();
            }

            /// <summary>
            /// The notification is scheduled five seconds from now, and only when
            /// showResultNotification is set and the pass found a new calendar.
            /// </summary>
            public async Task<bool> UpdateAll(bool showResultNotification)
            {
                var result = await UpdateCalendarsAndSheets();

                if (showResultNotification && result)
                    DependencyService.Get<ILocalNotification>().Show(infoTitle, infoBody, infoSubtitle, DateTime.Now.AddSeconds(5), infoId);

                return result;
            }

        /// <summary>
        /// Any exception ends the pass early; calendars already handled keep their changes and the
        /// flag gathered so far is returned.
        /// </summary>
        private async Task<bool> UpdateCalendarsAndSheets()
        {
            bool someNew = false;

            try

            {
                // Use the method from your data store to fetch the updated data
                var onlCalendars = await DataStore.GetCalendarsWithProductsAsync();  // without childrens (calendarDays, ...)
                var offCalendars = await App.Database.GetCalendarsWithChildrenAsync();

                // Überprüfe, welche Kalender aktualisiert wurden oder neu hinzugefügt wurden
                foreach (var onlCalendar in onlCalendars)
                {

                    var offCalendar = offCalendars.Find(c => c.id == onlCalendar.id);

                    if (offCalendar != null)    // old calendar exists already
                    {
                        var productPurchase = await App.Database.GetFirstProductPurchaseAsync(offCalendar.product_id);
                        bool purchased = (productPurchase != null);
                        

                        // Days are replaced only for purchased calendars whose stored version is
                        // lower; an equal version or a missing purchase only refreshes the
                        // calendar record.
                        if (offCalendar.version < onlCalendar.version && purchased)
                        {
                            await UpdateCalendarAndSheets(offCalendar, onlCalendar);
                        }
                        else
                        {
                            await UpdateCalendar(onlCalendar);
                        }
                    }
                    else
                    {
                        someNew = true;
                        await UpdateCalendar(onlCalendar);

                    }
                }
            }

            catch (Exception) { }

            return someNew;
        }


        private async Task UpdateCalendarAndSheets(Calendar oldCalendar, Calendar newCalendar)
        {
            // Hole alle OnlineDays, wenn ein Kalender aktualisiert wird das ist die gesamte Datenbank des Kalenders
            var onlDays = await DataStore.GetCalendarDaysAsync(oldCalendar.id, 370);

            // Stored days are replaced in one transaction and the calendar record updated only
            // when more than 350 days came back; a shorter result changes nothing, so the stored
            // version stays lower and the next pass tries again.
            if(onlDays.Count() > 350)
            {
                await App.Database.DeleteAndInsertCalendarDaysTransAsync(onlDays.ToList<CalendarDay>(), oldCalendar.id);
                await App.Database.UpdateCalendarWithChildrenAsync(newCalendar);
            }
        }

        private async Task UpdateCalendar(Calendar newCalendar)
        {
            await App.Database.UpdateCalendarWithChildrenAsync(newCalendar);               
        }

    }
}
