using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Plugin.InAppBilling;
using SQLite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DalneNia.Tests
{
    /// <summary>The phone the tests use: a fresh profile, the calendar service's stand-in with the tests' own data, and the launcher.</summary>
    public static class Phone
    {
        /// <summary>
        /// Read once, so every test and the service data use the same year.
        /// </summary>
        public static readonly int Year = DateTime.Now.Year;
        /// <summary>
        /// Collects everything written to the console, including the stubs' "[email]" and
        /// "[browser]" lines that tests search.
        /// </summary>
        public static readonly StringWriter Output = new StringWriter();
        static string profile;
        static WebApplication service;

        /// <summary>
        /// Runs once, before any code in the test assembly is used.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            profile = Directory.CreateTempSubdirectory("dalnenia").FullName;
            // On Unix .NET takes LocalApplicationData from XDG_DATA_HOME, so the preferences file
            // and database land in the profile.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", profile);
            // Numbers are formatted with a decimal comma, as in the expected "1,2".
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Console.SetOut(Output);
        }

        /// <summary>A free calendar for this year (product not online), and a product online with calendars of this year and last year.</summary>
        public static void StartService()
        {
            // Started only once per run; later calls reuse it.
            if (service != null)
                return;
            var data = Directory.CreateTempSubdirectory("dalnenia-api").FullName;
            // Calendars refer to the sample day list "a", and calendar 2 gets two images.
            File.WriteAllText(Path.Combine(data, "data.json"), new JsonObject
            {
                ["Product"] = JsonNode.Parse($@"[{{""id"":1,""title"":""Tageslese"",""isOnline"":false,""coverFile_id"":1}},
                    {{""id"":2,""title"":""Lichtblicke"",""isOnline"":true,""coverFile_id"":1,""price"":9.99,""copyrightInfo"":""Lichtverlag""}},
                    {{""id"":3,""title"":""Alte Worte"",""isOnline"":true,""isReduced"":true,""coverFile_id"":1,""price"":2.99}}]"),
                ["MyFile"] = JsonNode.Parse(@"[{""id"":1,""name"":""cover.png""},{""id"":2,""name"":""see.png""}]"),
                ["Calendar"] = JsonNode.Parse($@"[{{""id"":1,""year"":{Year},""product_id"":1,""version"":1,""isOneFree"":true,""days"":""a""}},
                    {{""id"":2,""year"":{Year},""product_id"":2,""version"":2,""days"":""a""}},
                    {{""id"":3,""year"":{Year - 1},""product_id"":3,""version"":1,""days"":""a""}}]"),
                ["CalendarImageSet"] = JsonNode.Parse(@"[{""calendarId"":2,""myFileId"":2},{""calendarId"":2,""myFileId"":1}]"),
                ["SampleDays"] = JsonNode.Parse(@"{""a"":[{""scripture"":""<p>Der Herr ist mein Hirte.</p>"",""reference"":""Ps 23,1"",""title"":""<p>Ein guter Hirte</p>"",""text"":""<p>Er <b>kennt</b> dich.</p>"",""daily_reading"":""Ps 23 · Joh 10,11-16""}]}"),
            }.ToJsonString());
            // Port 0 lets the system choose a free port; the bound URL is read back after start.
            service = ApiServer.CalendarService.Create(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" }, data);
            service.StartAsync().Wait();
            var url = service.Urls.First();
            Host.ApplySettings(url, url);
        }

        public static string DatabasePath => Path.Combine(profile, "LocalDatabase.db3");

        /// <summary>Clears the app's data, the store's test purchases and the output, then starts the app from the launcher.</summary>
        public static string Launch(Action install = null)
        {
            StartService();
            // The Preferences stub reads the file on each call, so deleting it clears the settings
            // at once.
            File.Delete(Path.Combine(profile, "preferences.txt"));
            Environment.SetEnvironmentVariable("DALNENIA_DEVICE_APPS", null);
            InAppBillingImplementation.TestPurchases.Clear();
            // Reading App.Database makes the app open its database first, so the tables exist for
            // the deletes below.
            _ = DalneNia.App.Database;
            using (var db = new SQLiteConnection(DatabasePath))
                foreach (var table in new[] { "Product", "MyFile", "Calendar", "CalendarDay", "CalendarImageSet", "ProductPurchase", "CalendarDayNote" })
                    db.Execute($"DELETE FROM \"{table}\"");
            // The install step's Wait calls then run with no synchronization context on this
            // thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            install?.Invoke();
            // Cleared after the install step so Output holds only what the launched app prints.
            Output.GetStringBuilder().Clear();
            return Host.Launch();
        }

        /// <summary>Installs a purchased calendar of this year, with every day of the year, through the app's database.</summary>
        public static void InstallPurchased(int id = 2, int version = 2)
        {
            // The product is always 2, so calendars installed under other ids are Lichtblicke too.
            var calendar = new Models.Calendar { id = id, year = Year, version = version, product_id = 2, product = new Models.Product { id = 2, title = "Lichtblicke", isOnline = true } };
            App.Database.UpdateCalendarWithChildrenAsync(calendar).Wait();
            // Day offset d gets title "Blatt d+1", which is its day of the year: d = 59 is 1 March
            // in a non-leap year, "Blatt 60".
            var days = Enumerable.Range(0, DateTime.IsLeapYear(Year) ? 366 : 365).Select(d => new Models.CalendarDay
            {
                calendar_id = id, date = new DateTime(Year, 1, 1).AddDays(d).ToString("yyyy-MM-dd"), title = "<p>Blatt " + (d + 1) + "</p>",
                scripture = "<p>Gott ist Liebe.</p>", reference = "1. Joh 4,16", text = "<p>Bleibt in der Liebe.</p>", daily_reading = "Joh 3,16-18",
            }).ToList();
            App.Database.DeleteAndInsertCalendarDaysTransAsync(days, id).Wait();
            // The purchase for product 2 is replaced on each call.
            App.Database.DeleteAndInsertPurchaseAsync(new Models.ProductPurchase { product_id = 2, purchaseId = "p1" }).Wait();
        }

        /// <summary>The days of a calendar that the app's database holds, as committed.</summary>
        public static int StoredDays(int calendarId)
        {
            // A separate connection sees only rows the app has committed.
            using (var db = new SQLiteConnection(DatabasePath))
                return db.ExecuteScalar<int>("SELECT COUNT(*) FROM CalendarDay WHERE calendar_id = ?", calendarId);
        }

        /// <summary>
        /// Returns the screen text after the command.
        /// </summary>
        public static string Do(string command) => Host.Execute(command);
    }
}
