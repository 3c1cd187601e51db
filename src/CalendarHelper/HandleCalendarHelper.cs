/*
 * Opens a calendar's year view as a modal page and refreshes a calendar's stored days from a data
 * store. OpenCalendarPushAsync pushes the view only after the local database returns a day for the
 * requested calendar and date. AskAndForceCalendarDayUpdate requires a local purchase record for
 * the calendar's product, asks the user, downloads the days and replaces the stored ones, then
 * broadcasts Constants.Msg_AddCalendar so subscribers can reload.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace DalneNia.CalendarHelper
{
    public static class HandleCalendarHelper
    {
        #region CalendarOpen

        public static async Task<bool> OpenCalendarPushAsync(Page page, Calendar calendar, DateTime dateToOpen, bool showDatePicker = false)
        {
            CalendarDay calendarDay;
            // The returned day is only a presence check: with no day for that date nothing is
            // pushed and false lets the caller react, for example by offering an update.
            if ((calendarDay = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(calendar.id, dateToOpen)) != null)
            {
                var calendarviewpage = new CalendarViewPage(calendar, dateToOpen, showDatePicker) { Title = "Jahresansicht" };
                var navigationPage = new NavigationPage(calendarviewpage);
                navigationPage.Style = (Style)Xamarin.Forms.Application.Current.Resources["GlobalDefaultNavigationPage"];
                // The page-sheet presentation is an iOS-specific setting.
                navigationPage.On<Xamarin.Forms.PlatformConfiguration.iOS>()
                              .SetModalPresentationStyle(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.PageSheet);
                await page.Navigation.PushModalAsync(navigationPage);
                return true;
            }
            return false;
        }

        public static async Task AskAndForceCalendarDayUpdate(Page page, IDataStore dataStore, Calendar calendar)
        {
            ProductPurchase productPurchase;
            if ((productPurchase = await App.Database.GetFirstProductPurchaseAsync(calendar.product_id)) == null)
            {
                await page.DisplayAlert("Kalender nicht installiert", "Leider haben Sie diesen Kalender noch nicht erworben. Bitte laden Sie den Kalender über den Kiosk-Button oben rechts in der Home-Ansicht herunter.", "OK");
                return;
            }
            var alarm = "Soll dieser Kalender aktualisiert werden? Denn leider konnte auf diesem Gerät kein Kalenderblatt von heute gefunden werden. Für diesen Vorgang muss dein Gerät mit dem Internet verbunden sein.";
            var answer = await page.DisplayAlert("Aktualisierung?", alarm, "Ja", "Nein");
            if (answer)
            {
                var calendarDaysData = await dataStore.GetCalendarDaysAsync(calendar.id, 367);
                // When the download yields no days, the stored days are not deleted, so a failed
                // fetch leaves the existing calendar readable.
                if (calendarDaysData.Count() >= 1)
                {
                    await App.Database.DeleteAndInsertCalendarDaysTransAsync(calendarDaysData.ToList(), calendar.id);
                    // The sender is an empty string, so subscribers must listen on string senders
                    // for this message.
                    MessagingCenter.Send(string.Empty, Constants.Msg_AddCalendar);
                }
                else
                {
                    await page.DisplayAlert("Installation nicht erfolgreich", "Leider kann der Kalender aktuell nicht heruntergeladen werden. Bitte versuche es später erneut.", "OK");
                }
            }
        }
        #endregion
    }
}
