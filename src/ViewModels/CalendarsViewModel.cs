/*
 * Fills the calendar shelf. The load command first shows calendars from the local database, then
 * runs the update service. Only if the service reports changes does it reread the database and
 * rebuild the list. The list holds one group per year, newest year first, and IsBusy both blocks
 * overlapping loads and drives the busy indicator.
 */
using DalneNia.ExtendedModels;
using DalneNia.Models;
using DalneNia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalneNia.ViewModels
{
    public class CalendarsViewModel : BaseViewModel
    {
        public ObservableCollection<CalendarGroup> Calendars { get; set; }
        public Command LoadCalendarsCommand { get; set; }

        public CalendarsViewModel()
        {
            Title = "Kalender-Regal";
            Calendars = new ObservableCollection<CalendarGroup>();
            LoadCalendarsCommand = new Command(async () => await ExecuteLoadCalendarsCommand());
        }

        private async Task ExecuteLoadCalendarsCommand()
        {
            // IsBusy acts as a reentrancy guard. It is also cleared as soon as local data is
            // shown, so the indicator stops before the online update ends. The finally block
            // covers the empty-database and error cases.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                await LoadCalendarsOfflineAndShow(true);
                await UpdateCalendarsAndShow();
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadCalendarsOfflineAndShow(bool changeIsBusy)
        {
            var data = await App.Database.GetCalendarsWithChildrenAsync();
            if (data.Any())
            {
                SetAndOrderCalendarList(data);
                if (changeIsBusy)
                {
	                IsBusy = false;
                }
            }
        }

        private async Task UpdateCalendarsAndShow()
        {
	        var updateService = new UpdateService();
	        var changesMade = await updateService.UpdateAll(false);
	        if (changesMade)
	        {
		        await LoadCalendarsOfflineAndShow(false);
	        }
        }

        /// <summary>
        /// Grouping compares each calendar's year with the previous one after the descending sort,
        /// which makes equal years adjacent. For example, years 2023, 2024, 2023 sort to 2024,
        /// 2023, 2023 and give the groups [2024] and [2023, 2023]. An empty list leaves Calendars
        /// empty.
        /// </summary>
        public void SetAndOrderCalendarList(List<Calendar> data)
        {
	        // Clear Calendars, we will refill
	        Calendars.Clear();

            // newest year first
            data = data.OrderByDescending(i => i.year).ToList();

            // get first Calendar
            if (data.Any())
            {
                var calendar = data.ElementAt(0);
                Calendars.Add(new CalendarGroup(calendar.year) { calendar });
            }

            // add every new Calendar to ObservableCollection
            for (var i = 1; i < data.Count(); i++)
            {
                var calendar = data.ElementAt(i);
                if (calendar.year != data.ElementAt(i - 1).year)
                {
                    Calendars.Add(new CalendarGroup(calendar.year) { calendar });
                }
                else
                {
                    Calendars.Last().Add(calendar);
                }
            }
        }
    }
}
