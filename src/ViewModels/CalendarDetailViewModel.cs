/*
 * Backs the detail view of one calendar. It fetches a limited number of days from the remote data
 * store, checks the local database for a purchase of the calendar's product, copies up to 367 days
 * into local storage, and adds the calendar to the home selection. Every method dereferences
 * Calendar, so the constructor's null default must be replaced before any call.
 */
using DalneNia.Models;
using DalneNia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalneNia.ViewModels
{
    public class CalendarDetailViewModel : BaseViewModel
    {
        public Calendar Calendar { get; set; }
        private bool isPurchased = false;

        public bool IsPurchased { get => isPurchased; set => SetProperty(ref isPurchased, value); }

        public CalendarDetailViewModel(Calendar calendar = null)
        {
            Calendar = calendar;
            Title = "Kalender-Details";
        }

        public async Task<List<CalendarDay>> GetCalendarDays(int limit)
        {
            var calendarDays = new List<CalendarDay>();

            // Any failure, including a remote error, yields an empty list, so callers cannot tell
            // "no days" from "failed".
            try
            {
                var calendarDaysEnum = await DataStore.GetCalendarDaysAsync(Calendar.id, limit);
                calendarDays = calendarDaysEnum.ToList();
            }
            catch (Exception)
            {
                // ignored
            }

            return calendarDays;
        }

        public async Task UpdateCalendarPurchaseState()
        {
            var productPurchase = await App.Database.GetFirstProductPurchaseAsync(Calendar.product_id);
            IsPurchased = productPurchase != null;
        }

        public void UpdateHomeCalendars()
        {
            // When more than two home ids are stored, the numerically smallest is passed with
            // false before this calendar's id is passed with true. For example, ids {7, 3, 9} drop
            // 3 first.
            var oldIds = FunctionsService.GetHomeCalendarIds();
            if (oldIds.Count() > 2)
            {
                oldIds = oldIds.OrderBy(i => i).ToList();
                FunctionsService.ChangeHomeCalendarId(oldIds[0], false);
            }

            FunctionsService.ChangeHomeCalendarId(Calendar.id, true);
        }

        public async Task<bool> SaveAllCalendarDays()
        {
            try
            {
                var calendarDaysEnum = await DataStore.GetCalendarDaysAsync(Calendar.id, 367);
                // Stored days are replaced only when more than one day comes back. An empty or
                // single-day response leaves local days untouched and returns false, and so does
                // any exception.
                if (calendarDaysEnum.Count() > 1)
                {
                    await App.Database.DeleteAndInsertCalendarDaysTransAsync(calendarDaysEnum.ToList(), Calendar.id);
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
