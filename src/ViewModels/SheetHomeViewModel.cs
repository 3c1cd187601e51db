/*
 * Chooses the sheets for the home screen. Today's days are read from the local database, narrowed
 * to the calendars picked for home if any are picked, sorted so current-year calendars come first,
 * and cut to a configured maximum. If none are left, it switches to online mode and asks the
 * remote data store for one free day instead. The day, year and name properties are bindable but
 * are not set here.
 */
using DalneNia.Models;
using DalneNia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalneNia.ViewModels
{
    public class SheetHomeViewModel : BaseViewModel
    {
        private string dayNameFirst = String.Empty;
        private string dayNameSecond = String.Empty;
        private string year = String.Empty;
        private string calendarName = String.Empty;
        public List<CalendarDay> CalendarDays { get; set; }
        public string DayNameFirst { get => dayNameFirst; set => SetProperty(ref dayNameFirst, value); }
        public string DayNameSecond { get => dayNameSecond; set => SetProperty(ref dayNameSecond, value); }
        public string Year { get => year; set => SetProperty(ref year, value); }
        public string CalendarName { get => calendarName; set => SetProperty(ref calendarName, value); }
        private bool onlineMode = false;
        public bool OnlineMode { get => onlineMode; set => SetProperty(ref onlineMode, value); }

        public SheetHomeViewModel()
        {
            Title = "BRAVOBEX Kalender";
        }

        public async Task ReloadCalendarDaysAsync()
        {
            IsBusy = true;
            // CalendarDays raises no change notification, and the offline branch replaces the list
            // with a new one. Views therefore need to read it again after the await.
            if (CalendarDays != null)
            {
                CalendarDays.Clear();
            }
            else
            {
                CalendarDays = new List<CalendarDay>();
            }

            // Offline-Modus
            var todaysCalendarDays = await App.Database.GetCalendarDaysAndChildrenWhereDateAsync(DateTime.Now);

            var ids = FunctionsService.GetHomeCalendarIds();
            // An empty selection keeps today's days from every stored calendar.
            if (ids.Any())
            {
                // only calendardays from selected calendars
                todaysCalendarDays = todaysCalendarDays.Where(i => ids.Contains(i.calendar_id)).ToList();
            }

            if (todaysCalendarDays.Any())
            {
                OnlineMode = false;
                CalendarDays = SortCalendarDays(todaysCalendarDays).Take(Constants.Max_CalendarsToShow).ToList();
            }
            else
            {
                OnlineMode = true;
                try
                {
                    // A remote failure is ignored, which leaves the list empty with OnlineMode
                    // still true.
                    var calendarDay = await DataStore.GetFreeCalendarDayAsync(false);
                    CalendarDays.Add(calendarDay);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            IsBusy = false;
        }

        /// <summary>
        /// The result order is: current-year days by ascending title, then earlier years newest
        /// first, then later years newest first. With a current year of 2024 and days A(2024),
        /// B(2023), C(2025), D(2024), the year sort gives C, A, D, B. Moving later years back gives
        /// B, C, A, D, and inserting D then A at the front gives A, D, B, C.
        /// </summary>
        public List<CalendarDay> SortCalendarDays(List<CalendarDay> calendarDays)
        {
	        var actualYear = DateTime.Now.Year;

            // sort them by year descending
            calendarDays = calendarDays.OrderByDescending(i => i.calendar.year).ToList();

            // move items with actual or later year to the end
            var nextCalendarDays = calendarDays.FindAll(i => i.calendar.year >= actualYear);
            if (nextCalendarDays.Count > 0)
            {
                foreach (var calendarDay in nextCalendarDays)
                {
                    calendarDays.Remove(calendarDay);
                    calendarDays.Add(calendarDay);
                }
            }

            // move items with actual year to the front, ordered by title
            var actualCalendarDays = calendarDays.FindAll(i => i.calendar.year == actualYear);
            if (actualCalendarDays.Count > 0)
            {
                // Every current-year day needs a calendar with a product, because the title is
                // read here.
                actualCalendarDays = actualCalendarDays.OrderByDescending(i => i.calendar.product.title).ToList();
                foreach (var calendarDay in actualCalendarDays)
                {
                    calendarDays.Remove(calendarDay);
                    calendarDays.Insert(0, calendarDay);
                }
            }

            return calendarDays;
        }
    }
}
