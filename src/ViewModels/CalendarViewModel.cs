/*
 * Holds a sliding window of sheets for one calendar in an ObservableCollection, read entirely from
 * the local database. LoadAndAddCalendarDaysStart seeds the window around a date. After that, the
 * left and right loaders extend it from the date string of the current first or last sheet. Days
 * missing from the database are skipped, so the window can have gaps, and its ends are found by
 * parsing stored dates, not by counting.
 */
using DalneNia.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DalneNia.ViewModels
{
    public class CalendarViewModel : BaseViewModel
    {
        public Calendar Calendar { get; set; }
        public DateTime CalendarDate { get; set; }

        public ObservableCollection<CalendarDay> CalendarDays { get; set; }

        public CalendarViewModel(Calendar calendar, DateTime date)
        {
            Calendar = calendar;
            CalendarDate = date;
            CalendarDays = new ObservableCollection<CalendarDay>();
        }

        public async Task<System.Collections.Generic.List<CalendarDay>> GetCalendarDaysFromTodayAsync(DateTime startDate)
        {
            // Returns the days from startDate on as a plain list and leaves CalendarDays
            // unchanged.
            var calendarDays = await App.Database.GetCalendarDayAndChildrenWhereCalendarWithStartAsync(Calendar.id, startDate);
            return calendarDays;
        }

        /// <summary>
        /// The start day and the next day are appended first, then the previous day is inserted at
        /// index 0. This gives [day-1, day, day+1] when all three exist. On a non-empty collection
        /// these are added to what is already there.
        /// </summary>
        public async Task LoadAndAddCalendarDaysStart(DateTime startDate)
        {
            // loade erstes Kalenderblatt
            var frontItem = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, startDate);
            if (frontItem != null)
            {
                CalendarDays.Add(frontItem);
            }

            // loade zweites Kalenderblatt
            var secondItem = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, startDate.AddDays(1));
            if (secondItem != null)
            {
                CalendarDays.Add(secondItem);
            }

            // loade vorheriges Kalenderblatt
            var beforeFrontItem = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, startDate.AddDays(-1));
            if (beforeFrontItem != null)
            {
                CalendarDays.Insert(0, beforeFrontItem);
            }
        }

        /// <summary>
        /// Walks back cache days from the earliest loaded sheet and inserts each day found at index
        /// 0, which keeps date order. For example, with a first date of 10 May and a cache of 3, it
        /// tries 9, 8 and 7 May. This needs at least one loaded sheet whose date parses.
        /// </summary>
        public async Task LoadAndAddCalendarDaysLeft(int cache)
        {
            var startDate = DateTime.Parse(CalendarDays.FirstOrDefault().date);
            for (int i = -1; i >= -cache; i--)
            {
                var day = startDate.AddDays(i);
                var nextDay = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, day);
                if (nextDay != null)
                {
                    CalendarDays.Insert(0, nextDay);
                }
            }
        }

        /// <summary>
        /// Mirrors the left loader: it tries the cache days after the last loaded sheet and appends
        /// those found. If none exist, the next call starts from the same last sheet.
        /// </summary>
        public async Task LoadAndAddCalendarDaysRight(int cache)
        {
            var startDate = DateTime.Parse(CalendarDays.LastOrDefault().date);
            for (int i = 1; i <= cache; i++)
            {
                var day = startDate.AddDays(i);
                var nextDay = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, day);
                if (nextDay != null)
                {
                    CalendarDays.Add(nextDay);
                }
            }
        }

        /// <summary>
        /// Appends only the day right after the last sheet. Last() throws InvalidOperationException
        /// on an empty collection.
        /// </summary>
        public async Task LoadAndAddCalendarDayRight()
        {
            var startDate = DateTime.Parse(CalendarDays.Last().date);
            var nextDay = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(Calendar.id, startDate.AddDays(1));
            if (nextDay != null)
            {
                CalendarDays.Add(nextDay);
            }
        }
    }
}
