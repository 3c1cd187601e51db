/*
 * Groups calendars under a year heading for grouped lists: the constructor sets Title to
 * "Kalenderjahr " plus the year and ShortName to the bare year, leaving Subtitle null.
 */
using System.Collections.ObjectModel;
using DalneNia.Models;

namespace DalneNia.ExtendedModels
{
    public class CalendarGroup : ObservableCollection<Calendar>
    {
        public string Title { get; set; }
        public string ShortName { get; set; }
        public string Subtitle { get; set; }

        public CalendarGroup(int year)
        {
            Title = "Kalenderjahr " + year.ToString();
            ShortName = year.ToString();
        }
    }
}
