/*
 * Offline storage for calendars, calendar days, notes and product purchases over one SQLite async
 * connection. The constructor creates every table before any query can run. Reads mostly use the
 * WithChildren extensions so related objects come back filled in. Date filters compare
 * invariant-formatted prefixes such as "MM-dd" or "yyyy-MM" against each day's date string with
 * Contains. Writes for a calendar's days and a product's purchase delete the old rows before
 * inserting the new ones.
 */
using DalneNia.Models;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Calendar = DalneNia.Models.Calendar;

namespace DalneNia.Services
{
    /// <summary>
    /// DO NOT TOUCH THIS: http://sqlite.org/datatype3.html
    /// </summary>
    public class LocalDatabase
    {
        /// <summary>
        /// The one connection shared by every method of this class.
        /// </summary>
        readonly SQLiteAsyncConnection database;

        public LocalDatabase(string dbPath)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns
            // are stored as ticks.
            database = new SQLiteAsyncConnection(dbPath, true);


            // Create tables
            database.CreateTableAsync<Product>().Wait();
            // Each Wait blocks the constructor until its table exists, so methods called after
            // construction never meet a missing table.
            database.CreateTableAsync<MyFile>().Wait();
            database.CreateTableAsync<Calendar>().Wait();
            database.CreateTableAsync<CalendarDay>().Wait();
            database.CreateTableAsync<CalendarImageSet>().Wait();
            database.CreateTableAsync<ProductPurchase>().Wait();
            database.CreateTableAsync<CalendarDayNote>().Wait();
        }


        #region Calendar


        public Task<List<Calendar>> GetCalendarsWithChildrenAsync()
        {
            return database.GetAllWithChildrenAsync<Calendar>();
        }

        public Task UpdateCalendarsWithChildrenAsync(List<Calendar> items)
        {
            // Inserts or replaces every calendar together with its related objects, matching
            // existing rows by primary key.
            return database.InsertOrReplaceAllWithChildrenAsync(items);
        }
        public Task UpdateCalendarWithChildrenAsync(Calendar item)
        {
            return database.InsertOrReplaceWithChildrenAsync(item);
        }
        public Task<List<CalendarDay>> GetCalendarDaysAndChildrenWhereDateAsync(DateTime date)
        {
            // Only month and day are used, so the result spans every year. For example, 5 March
            // 2024 gives "03-05", which matches days dated 2023-03-05 and 2024-03-05 alike.
            var dateString = date.ToString("MM-dd", CultureInfo.InvariantCulture);
            return database.GetAllWithChildrenAsync<CalendarDay>(i => i.date.Contains(dateString));
        }
        public Task<List<CalendarDay>> GetCalendarDaysAndChildrenWhereDateWithYearAsync(DateTime date)
        {
            var dateString = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            return database.GetAllWithChildrenAsync<CalendarDay>(i => i.date.Contains(dateString));
        }
        public Task<List<CalendarDay>> GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(int calendar_id)
        {
            // This overload applies no date filter and returns every stored day of the calendar.
            return database.GetAllWithChildrenAsync<CalendarDay>(i => i.calendar_id.Equals(calendar_id));
        }
        public Task<List<CalendarDay>> GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(int calendar_id, DateTime startDate)
        {
            // For example, any date in March 2024 gives "2024-03", which selects that month's days
            // of the given calendar.
            var dateString = startDate.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            return database.GetAllWithChildrenAsync<CalendarDay>(i => i.date.Contains(dateString) && i.calendar_id.Equals(calendar_id));
        }
        public async Task<CalendarDay> GetCalendarDayAndChildrenWhereCalendarAsync(int calendar_id, DateTime date)
        {
            var dateString = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            var calendarDays = await database.GetAllWithChildrenAsync<CalendarDay>(i => i.date.Contains(dateString) && i.calendar_id.Equals(calendar_id));
            // Returns null when no day of that calendar has that date.
            return calendarDays.FirstOrDefault();
        }
        /// <summary>
        /// Loads all days of the calendar, then filters them in memory. DateTime.Parse reads each
        /// stored date with the current culture and throws on a date string it cannot read.
        /// </summary>
        public async Task<List<CalendarDay>> GetCalendarDayAndChildrenWhereCalendarWithStartAsync(int calendar_id, DateTime dateStart)
        {
            // older apis dont support dates in nested objects filters, so we have to do it manually
            var items = await database.GetAllWithChildrenAsync<CalendarDay>(i => i.calendar_id.Equals(calendar_id));

            // where date is bigger/equal start date
            items = items.Where(i => DateTime.Parse(i.date) >= dateStart).ToList();

            return items;
        }
        public Task<List<CalendarDay>> GetCalendarDaysAndChildrenWhereMonthAsync(DateTime date)
        {
            var dateString = date.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            return database.GetAllWithChildrenAsync<CalendarDay>(i => i.date.Contains(dateString));
        }

        public async Task DeleteAndInsertCalendarDaysTransAsync(List<CalendarDay> items, int calendar_id)
        {
            // With an empty list nothing happens, so the stored days of that calendar are kept
            // rather than wiped.
            if (items.Count > 0)
            {
                // Delete and insert run in one transaction, so a failing insert rolls back the
                // delete and the old days stay.
                await database.RunInTransactionAsync((tran) =>
                {
                    //Worst Case
                    tran.Query<CalendarDay>("DELETE FROM CalendarDay WHERE calendar_id = ?", calendar_id);

                    // The second argument asks InsertAll for its own transaction, which nests
                    // inside the surrounding one.
                    tran.InsertAll(items, true);


                });
            }
        }
        #endregion
        #region Calendarday notes
        /// <summary>
        /// Get a calendardaynote by linked new calendarDay
        /// </summary>
        /// <param name="calendarDay"></param>
        /// <returns></returns>
        public async Task<CalendarDayNote> GetCalendarDayNote(CalendarDay calendarDay, bool isRecursive)
        {
            // Matches on the calendar id and on the note's stored date containing the day's date,
            // and returns null if none matches. Table queries do not load children.
            var calendarDayNote = await this.database.Table<CalendarDayNote>().FirstOrDefaultAsync(i => i.calendar_id.Equals(calendarDay.calendar_id) && i.calendarDay_date.Contains(calendarDay.date));

            // The owning calendar, with its children, is loaded only on request and only when a
            // note was found.
            if (isRecursive && calendarDayNote != null)
            {
                calendarDayNote.calendar = await this.database.GetWithChildrenAsync<Calendar>(calendarDay.calendar_id);
            }

            return calendarDayNote;
        }

        public Task InsertOrUpdateCalendarDayNote(CalendarDayNote calendarDayNote)
        {
            // An id of 0 is taken to mean the note has not been stored yet. Any other id updates
            // the row with that key.
            if (calendarDayNote.id == 0)
            {
                return this.database.InsertAsync(calendarDayNote);
            }
            return this.database.UpdateAsync(calendarDayNote);
        }

        public Task<List<CalendarDayNote>> GetAllCalendarDayNotes()
        {
            return this.database.GetAllWithChildrenAsync<CalendarDayNote>();
        }

        public Task<int> DeleteCalendarDayNote(CalendarDayNote calendarDayNote)
        {
            // Resolves to the number of rows deleted.
            return this.database.DeleteAsync(calendarDayNote);
        }

        #endregion
        #region ProductPurchase
        public Task<ProductPurchase> GetFirstProductPurchaseAsync(int product_id)
        {
            // Returns the first purchase of the product, or null if there is none.
            return database.Table<ProductPurchase>().FirstOrDefaultAsync(i => i.product_id == product_id);
        }

        /// <summary>
        /// Purchase löschen, und neuen einfügen.
        /// </summary>
        /// <param name="purchase"></param>
        /// <returns></returns>
        public async Task DeleteAndInsertPurchaseAsync(ProductPurchase purchase)
        {
            // Removes every stored purchase of the same product first, so the inserted one is the
            // only row left for that product.
            if (purchase != null)
                await database.QueryAsync<ProductPurchase>("DELETE FROM ProductPurchase WHERE product_id = ?", purchase.product_id);

            await database.InsertAsync(purchase);
        }
        #endregion
    }
}
