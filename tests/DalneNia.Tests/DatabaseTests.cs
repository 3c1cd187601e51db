/*
 * Checks the app's local database directly against a fresh file, with no phone or service
 * involved. Each test writes calendars, days, purchases or notes through the same methods the app
 * uses and reads them back through its queries. The assertions fix how each query picks rows by
 * calendar, by date, by month or from a start date. They also check which related objects come
 * back loaded, and that a replace of a calendar's days is all or nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalneNia.Models;
using DalneNia.Services;
using Xunit;

namespace DalneNia.Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own database in a new
        /// temporary directory and sees none of the other tests' rows.
        /// </summary>
        readonly LocalDatabase database = new LocalDatabase(Path.Combine(Directory.CreateTempSubdirectory("dalnenia-db").FullName, "test.db3"));

        /// <summary>
        /// The title is set to the date so that a test can tell the returned days apart by either
        /// field.
        /// </summary>
        static CalendarDay Day(int calendar, string date) => new CalendarDay { calendar_id = calendar, date = date, title = date };

        [Fact]
        public void CalendarIsReadBackWithProductCoverImagesAndPurchases()
        {
            database.UpdateCalendarsWithChildrenAsync(new List<Calendar> { new Calendar
            {
                id = 7, year = 2026, product_id = 3,
                product = new Product { id = 3, title = "Lichtblicke", coverFile_id = 9, coverFile = new MyFile { id = 9, name = "cover.png" } },
                imageSet = new List<MyFile> { new MyFile { id = 10, name = "a.png" }, new MyFile { id = 11, name = "b.png" } },
            } }).Wait();
            // Two purchases for product 3 are written in turn; the single purchase read back below
            // shows the second replaced the first instead of being added beside it.
            database.DeleteAndInsertPurchaseAsync(new ProductPurchase { product_id = 3, purchaseId = "old" }).Wait();
            database.DeleteAndInsertPurchaseAsync(new ProductPurchase { product_id = 3, purchaseId = "new" }).Wait();

            // The calendar is read back with its children: the product with its cover file and
            // purchases, and the image set.
            var calendar = database.GetCalendarsWithChildrenAsync().Result.Single();

            Assert.Equal("Lichtblicke", calendar.product.title);
            Assert.Equal("cover.png", calendar.product.coverFile.name);
            Assert.Equal(new[] { "a.png", "b.png" }, calendar.imageSet.Select(f => f.name).OrderBy(n => n));
            Assert.Equal("new", calendar.product.purchases.Single().purchaseId);
            Assert.Equal("new", database.GetFirstProductPurchaseAsync(3).Result.purchaseId);
        }

        [Fact]
        public void DaysAreFoundByDateMonthAndStartAndReplacedWholeOrNotAtAll()
        {
            database.UpdateCalendarWithChildrenAsync(new Calendar { id = 1, year = 2026, product_id = 1, product = new Product { id = 1, title = "A" } }).Wait();
            database.DeleteAndInsertCalendarDaysTransAsync(new List<CalendarDay> { Day(1, "2025-03-05"), Day(1, "2026-03-05"), Day(1, "2026-03-06"), Day(1, "2026-04-01"), Day(2, "2026-03-05") }, 1).Wait();

            // The year of the argument is ignored and rows of every calendar count: 2025-03-05 and
            // 2026-03-05 of calendar 1 plus 2026-03-05 of calendar 2 give 3.
            Assert.Equal(3, database.GetCalendarDaysAndChildrenWhereDateAsync(new DateTime(2024, 3, 5)).Result.Count);
            // The day comes back with its calendar and that calendar's product loaded.
            Assert.Equal("A", database.GetCalendarDayAndChildrenWhereCalendarAsync(1, new DateTime(2026, 3, 5)).Result.calendar.product.title);
            // Only March 2026 of calendar 1 counts, 03-05 and 03-06, so the 2025 day is left out
            // and the day of the month in the argument does not matter.
            Assert.Equal(2, database.GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(1, new DateTime(2026, 3, 20)).Result.Count);
            // Days from the start date on, in date order; the earlier 2026-03-05 is left out.
            Assert.Equal(new[] { "2026-03-06", "2026-04-01" }, database.GetCalendarDayAndChildrenWhereCalendarWithStartAsync(1, new DateTime(2026, 3, 6)).Result.Select(d => d.date));

            // An empty list deletes nothing: the four days of calendar 1 are still there.
            database.DeleteAndInsertCalendarDaysTransAsync(new List<CalendarDay>(), 1).Wait();
            // Without a date this overload returns every day of the calendar, across years.
            Assert.Equal(4, database.GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(1).Result.Count);

            // A non-empty list replaces all of calendar 1's days.
            database.DeleteAndInsertCalendarDaysTransAsync(new List<CalendarDay> { Day(1, "2026-05-01") }, 1).Wait();
            Assert.Equal("2026-05-01", database.GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(1).Result.Single().date);
            // The day of calendar 2 is untouched by the replace for calendar 1.
            Assert.Single(database.GetCalendarDaysAndChildrenWhereCalendarAndMonthAsync(2).Result);
        }

        [Fact]
        public void NoteIsFoundByCalendarAndDateWithItsCalendar()
        {
            database.UpdateCalendarWithChildrenAsync(new Calendar { id = 4, year = 2026, product_id = 5, product = new Product { id = 5, title = "Worte" } }).Wait();
            database.InsertOrUpdateCalendarDayNote(new CalendarDayNote { calendar_id = 4, calendarDay_date = "2026-02-01", noteTitle = "Merken" }).Wait();

            // The note is found by the day's calendar id and date; true also loads the note's
            // calendar.
            var note = database.GetCalendarDayNote(Day(4, "2026-02-01"), true).Result;

            Assert.Equal("Merken", note.noteTitle);
            // The subtitle starts with the day's date as day.month.year, then the product title of
            // the loaded calendar.
            Assert.StartsWith("01.02.2026 | Worte", note.ListSubtitle);
            // A date with no note gives null, not an empty note.
            Assert.Null(database.GetCalendarDayNote(Day(4, "2026-02-02"), true).Result);
            // With false the note is found but its calendar is left unloaded.
            Assert.Null(database.GetCalendarDayNote(Day(4, "2026-02-01"), false).Result.calendar);
        }
    }
}
