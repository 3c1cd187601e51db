/*
 * Shared static settings for the app: API and file base addresses, relative query paths carrying
 * JSON filters, message keys, display options and preference keys. The paths are read by
 * OnlineDataStore, which resolves them against ApiUrl and fills the parameterised ones with
 * string.Format.
 */
using DalneNia.Models;
using System;

namespace DalneNia.Services
{
    public static class Constants
    {
		public static string ApiUrl = "https://apissl.calendar-service.example/api";
        public static string AudioFilesUrl = "https://files.calendar-service.example/calendarDayAudio";
        public static string ApiDownloadFileUrl = "https://files.calendar-service.example/calendarDayImages";
        public static int Max_CalendarsToShow = 3;

        #region Api
        /// <summary>
        /// Used as-is, without string.Format, so its braces are single. It includes imageSet and
        /// each product with its coverFile, keeps only online products, and sorts newest year
        /// first.
        /// </summary>
        public static string Url_GetCalendars = @"Calendars?filter={""include"":[""imageSet"",{""relation"":""product"",""scope"":{""include"":""coverFile"", ""where"":{""isOnline"":1}}}], ""order"":""year DESC""}";
        /// <summary>
        /// The _P suffix marks a string.Format template, so literal braces are doubled and {0}
        /// takes the year. For example, "2024" selects the calendar with isOneFree 1 and year 2024,
        /// together with its days, imageSet and product cover.
        /// </summary>
        public static string Url_GetFreeCalendar_P = @"Calendars/findOne?filter={{""include"":[""calendarDays"",""imageSet"",{{""relation"":""product"",""scope"":{{""include"":""coverFile""}}}}], ""where"":{{""and"":[{{""isOneFree"":1}},{{""year"":{0}}}]}}}}";
        /// <summary>
        /// {0} is the calendar_id and {1} the limit, so calendar 7 with limit 30 asks for at most
        /// 30 days of calendar 7, sorted by date ascending.
        /// </summary>
        public static string Url_GetCalendarDays_P = @"CalendarDays?filter={{""where"":{{""calendar_id"":{0}}}, ""order"":""date ASC"", ""limit"":{1}}}";
        #endregion

        #region Message Keys
        public static string Msg_AddCalendar = "AddCalendar";
        public static string Msg_OnResume = "OnResume";
        public static string Msg_CalendarViewDPickerClicked = "CalendarViewDPickerClicked";
        public static string Msg_ChangeNotes = "ChangeNotes";
        public static string Msg_ChangeNotes_DeleteNote = "ChangeNotes_DeleteNote";
        public static string Msg_ChangeNotes_AddNote = "ChangeNotes_AddNote";
        public static string Msg_AddNoteText = "AddNoteText";
        public static string Msg_ReadAllSheetsClicked = "ReadAllSheetsClicked";
        #endregion

		/// <summary>
		/// Static field initializers run in textual order, so ApiDownloadFileUrl is already set
		/// here. If this line moved above it, the concatenation would see null and yield only
		/// "/header-031.jpg".
		/// </summary>
		public static String Default_ImageUrl = ApiDownloadFileUrl + "/header-031.jpg";

        #region Config Values
        // Text Size
        public static TextSize[] TextSizes = new TextSize[]
        {
            new TextSize(){Size = 16, Title = "Klein (Stufe 1)"},
            new TextSize(){Size = 18, Title = "Mittel (Stufe 2)"},
            new TextSize(){Size = 24, Title = "Groß (Stufe 3)"},
        };

        // Audio Geschwindigkeit
        public static AudioSpeed[] AudioSpeeds = new AudioSpeed[]
        {
            new AudioSpeed(){Speed = 0.8f, Title = "Langsamer"},
            new AudioSpeed(){Speed = 1.0f, Title = "Normal"},
            new AudioSpeed(){Speed = 1.2f, Title = "Schneller"},
        };
        #endregion

        #region Preferences Key
        /// <summary>
        /// These values are the stored preference names. Some carry the "Sett_" prefix and some do
        /// not. Changing any value would make previously saved settings unreachable under the new
        /// name.
        /// </summary>
        public static string Sett_NotificStatus = "NotificStatus";
		public static string Sett_OpenRefsExternStatus = "Sett_OpenRefsExternStatus";
		public static string Sett_NotificTime = "NotificTime";
        public static string Sett_InfoCopyShowed = "Sett_InfoCopyShowed";
        public static string Sett_TextSize = "Sett_TextSize";
        public static string Sett_AudioSpeed = "Sett_AudioSpeed";

        public static string Sett_HomeCalendarIds = "Sett_HomeCalendarIds";
        #endregion
    }
}
