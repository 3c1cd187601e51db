/*
 * Fetches calendars and calendar days from the remote JSON API through one HttpClient configured
 * for gzip, a 300-second timeout and the API base address. Each request uses a relative path from
 * Constants. Json.NET deserialization of the response runs on a worker thread via Task.Run. The
 * current year's free calendar is cached in a field and reused until a forced refresh.
 */
using DalneNia.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Calendar = DalneNia.Models.Calendar;

namespace DalneNia.Services
{
    public class OnlineDataStore : IDataStore
    {
        private HttpClient client;
        private Calendar freeCalendar;

        public OnlineDataStore()
        {
            HttpClientHandler httpClientHandler = new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip
            };

            // The handler decompresses gzip responses, and the Accept-Encoding header added next
            // asks the server to send them.
            client = new HttpClient(httpClientHandler);
            UpdateHttpClientSettings();
        }

        void UpdateHttpClientSettings()
        {
            client.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            client.Timeout = TimeSpan.FromSeconds(300);
            // The trailing slash makes relative paths such as "Calendars?..." append after "/api"
            // instead of replacing it.
            client.BaseAddress = new Uri($"{Constants.ApiUrl}/");
        }

        public async Task<IEnumerable<Calendar>> GetCalendarsWithProductsAsync()
        {
            var json = await client.GetStringAsync(Constants.Url_GetCalendars);
            var items = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<Calendar>>(json));
            // Calendars whose product came back null are left out.
            return items.Where(i => i.product != null);
        }

        public async Task<CalendarDay> GetFreeCalendarDayAsync(bool forceRefresh = false)
        {
            var now = DateTime.Now;
            var actualDay = now.ToString("MM-dd", CultureInfo.InvariantCulture);

            // The year is fixed when the cache is filled. A cached calendar therefore keeps
            // serving the same year until forceRefresh is passed.
            if (freeCalendar == null || forceRefresh)
            {
				Console.WriteLine("Load free calendar...");
                string year = now.Year.ToString();
                var json = await client.GetStringAsync(string.Format(Constants.Url_GetFreeCalendar_P, year));
                freeCalendar = await Task.Run(() => JsonConvert.DeserializeObject<Calendar>(json));
            }

            // Finds today's day by its "MM-dd" text. If no day matches, Find returns null and the
            // next line throws.
            var freeDay = freeCalendar.calendarDays.Find(i => i.date.Contains(actualDay));
            // The back-reference lets callers reach the calendar from the returned day.
            freeDay.calendar = freeCalendar;
            return freeDay;
        }

        public async Task<IEnumerable<CalendarDay>> GetCalendarDaysAsync(int calendar_id, int limit)
        {
            var json = await client.GetStringAsync(string.Format(Constants.Url_GetCalendarDays_P, calendar_id, limit));
            var items = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<CalendarDay>>(json));
            return items;
        }
    }
}
