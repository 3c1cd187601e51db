/*
 * Async reads of calendars with products, up to limit days of one calendar, and a free day,
 * optionally force-refreshed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalneNia.Models;

namespace DalneNia.Services
{
    public interface IDataStore
    {
        Task<IEnumerable<Calendar>> GetCalendarsWithProductsAsync();
        Task<IEnumerable<CalendarDay>> GetCalendarDaysAsync(int calendar_id, int limit);
        Task<CalendarDay> GetFreeCalendarDayAsync(bool forceRefresh = false);
    }
}
