/*
 * Turns one calendar day into display strings for a single sheet: the day number, month name,
 * four-digit year, product title and a random image URL. All are computed once in the constructor
 * from the day's date string. Later changes to CalendarDay or CalendarDate do not refresh them.
 */
using DalneNia.Models;
using DalneNia.Views;
using System;

namespace DalneNia.ViewModels
{
    public class SheetViewModel : BaseViewModel
    {
        private string dayNameFirst = string.Empty;
        private string dayNameSecond = string.Empty;
        private string year = string.Empty;
        private string calendarName = string.Empty;
        private string imageUrl = string.Empty;
        private int imageLoadHeight = 150;
        public CalendarDay CalendarDay { get; set; }
        public DateTime CalendarDate { get; set; }
        public string DayNameFirst { get => dayNameFirst; set => SetProperty(ref dayNameFirst, value); }
        public string DayNameSecond { get => dayNameSecond; set => SetProperty(ref dayNameSecond, value); }
        public string Year { get => year; set => SetProperty(ref year, value); }
        public string CalendarName { get => calendarName; set => SetProperty(ref calendarName, value); }
        public string ImageUrl { get => imageUrl; set => SetProperty(ref imageUrl, value); }
        public int ImageLoadHeight { get => imageLoadHeight; set => SetProperty(ref imageLoadHeight, value); }

        public SheetViewModel(CalendarDay calendarDay)
        {
            CalendarDay = calendarDay;
            // For example, "2024-03-05" gives "5", the name for March in the current culture, and
            // "2024".
            CalendarDate = DateTime.Parse(calendarDay.date);
            DayNameFirst = CalendarDate.Day.ToString();
            DayNameSecond = CalendarDate.ToString("MMMM");
            Year = CalendarDate.ToString("yyyy");
            // The name stays null when the day has no calendar or product. The image lookup still
            // receives the calendar as it is.
            CalendarName = calendarDay.calendar?.product?.title;
            ImageUrl = SheetHomePage.GetRandomCalendarImageUrl(calendarDay.calendar);
        }
    }
}
