/*
 * Builds the year-grouped list of purchased calendars for a selection page. LoadAllCalendars reads
 * every stored calendar from App.Database and keeps those whose product has at least one purchase.
 * It sorts them newest year first and marks each one as on the home screen when its id is among
 * the stored home ids. It then appends each calendar to the last group when the year repeats, or
 * starts a new CalendarGroup. IsBusy stops a second load from starting while one is running.
 */
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.ExtendedModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DalneNia.ViewModels
{
    public class ChooseCalendarsPageViewModel : BaseViewModel
    {
        public ObservableCollection<CalendarGroup> Calendars { get; set; }

        bool noCalendarsFound;
        public bool NoCalendarsFound
        {
            get { return noCalendarsFound; }
            set { SetProperty(ref noCalendarsFound, value); }
        }

        public ChooseCalendarsPageViewModel()
        {
            Calendars = new ObservableCollection<CalendarGroup>();
        }

        public async Task LoadAllCalendars()
        {
            // Returns at once while a load is running, so two loads never fill the same
            // collection.
            if (IsBusy)
                return;

            IsBusy = true;

            if (Calendars.Any())
                Calendars.Clear();

            try
            {
                var chosenIds = FunctionsService.GetHomeCalendarIds();

                var db_calendars_all = await App.Database.GetCalendarsWithChildrenAsync();
                // Sorting by year descending keeps equal years adjacent, which the grouping loop
                // relies on since it only compares neighbours.
                var db_calendars = db_calendars_all.Where(i => i.product.purchases.Any()).OrderByDescending(i => i.year).ToList();

                // 1.Item
                if (db_calendars.Any())
                {
                    NoCalendarsFound = false;

                    var item = db_calendars.ElementAt(0);
                    item.isOnHome = chosenIds.Contains(item.id);

                    Calendars.Add(new CalendarGroup(item.year) { item });
                }
                else
                {
                    // Set when no purchased calendar exists.
                    NoCalendarsFound = true;
                }

                // alle weiteren
                for (int i = 1; i < db_calendars.Count(); i++)
                {
                    var item = db_calendars.ElementAt(i);
                    item.isOnHome = chosenIds.Contains(item.id);

                    // For example, years 2024, 2024, 2023 give two groups: 2024 with two calendars
                    // and 2023 with one.
                    if (item.year != db_calendars.ElementAt(i - 1).year)
                    {
                        Calendars.Add(new CalendarGroup(item.year) { item });
                    }
                    else
                    {
                        Calendars.Last().Add(item);
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Runs even when an exception was caught, so later loads are not blocked. Groups
                // added before the exception stay in Calendars.
                IsBusy = false;
            }
        }
    }
}
