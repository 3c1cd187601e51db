using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using DalneNia.Services;
using Plugin.InAppBilling;
using Xamarin.Essentials;
using Xunit;

namespace DalneNia.Tests
{
    /// <summary>The jobs, driven from the launcher on the stand-in device, against the web service's stand-in.</summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTabsInStoredTextSizeAndTodaysFreeSheetOnline()
        {
            // The install action runs after the app's data is cleared and before the app starts,
            // so the stored text size 2 is what the app reads at startup; that size shows as 23
            // below.
            Phone.Launch(() => Preferences.Set(Constants.Sett_TextSize, 2));
            // Waits until the tip line appears, which the later assertions take to mean the free
            // sheet has loaded from the service.
            var screen = Host.WaitFor("Tipp: Wenn du diesen Kalender installierst");

            Assert.Contains("tabs: [Heute] | Meins | Mehr", screen);
            Assert.Contains("Keine Kalender installiert.", screen);
            // The free sheet is the sample day of the service's free calendar 1, with its HTML
            // tags removed.
            Assert.Contains("Der Herr ist mein Hirte.", screen);
            Assert.Equal(23d, Xamarin.Forms.Application.Current.Resources["GlobalFontSizeText"]);
        }

        [Fact]
        public void KioskListsOnlineCalendarsByYearAndBuyingUnpaidIsCanceled()
        {
            Phone.Launch();
            var kiosk = Phone.Do("tap Kiosk");
            // Calendar 2 of this year belongs to the online product Lichtblicke, so it is listed
            // under this year's heading.
            Assert.Contains($"# Kalenderjahr {Phone.Year}\n  - Lichtblicke", kiosk.Replace("\r", ""));
            Assert.True(kiosk.IndexOf($"# Kalenderjahr {Phone.Year}") < kiosk.IndexOf($"# Kalenderjahr {Phone.Year - 1}"));
            // Tageslese's product is not online in the service data, so the kiosk leaves it out.
            Assert.DoesNotContain("Tageslese", kiosk);
            // The last-year calendar 3 of the reduced product Alte Worte brings up this alert.
            Assert.Contains($"[alert] Rückblick: Dieser \"Alte Worte\"-Kalender ist aus dem Jahr {Phone.Year - 1}.", Phone.Do("tap {f559}"));
            Phone.Do("tap Alles klar!");

            // The details page lists the sample day's title.
            Assert.Contains("1. Ein guter Hirte", Phone.Do("tap Lichtblicke"));
            // The images rotate while the details are shown and stop when they are left.
            var images = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)Xamarin.Forms.Platform.Android.Screen.ShownPages().Last().FindByName("ImagesCarousel");
            System.Threading.Thread.Sleep(5500);
            // Lets pending main-thread work run before the position is read.
            Host.Settle();
            Assert.Equal(1, images.Position);
            Phone.Do("back");
            System.Threading.Thread.Sleep(5500);
            Host.Settle();
            // Still 1 after another wait, so the rotation stopped when the page was left.
            Assert.Equal(1, images.Position);

            Phone.Do("tap Lichtblicke");
            // Launch cleared the store's test purchases, so the purchase comes back as canceled.
            Assert.Contains("[alert] Abbruch: Der Kauf wurde abgebrochen. Status: Canceled", Phone.Do("tap Kalender kaufen"));
            Phone.Do("tap OK");
            // Restoring with no purchase in the store ends in an error alert.
            Assert.Contains("[alert] Sorry, da stimmt was nicht", Phone.Do("tap Schon gekauft?"));
        }

        [Fact]
        public void RemindersFireBootAndSwitchOff()
        {
            Phone.Launch(() => Phone.InstallPurchased());
            var tomorrow = DateTime.Today.AddDays(1);
            // InstallPurchased titles each day "Blatt" with its day of the year, so when tomorrow
            // is 10 January the alarm reads "#10 Lichtblicke - Blatt 10".
            Assert.Contains($"NotificationReceiver #{tomorrow.DayOfYear} Lichtblicke - Blatt {tomorrow.DayOfYear}", Phone.Do("alarms"));

            // Fires the pending alarms, which post the notification with the day's text.
            Phone.Do("fire");
            Assert.Contains($"notification {tomorrow.DayOfYear} | Lichtblicke - Blatt {tomorrow.DayOfYear} | Bleibt in der Liebe. | Tägliche Lese", Phone.Do("notifications"));

            // After a reboot the reminder alarm is set again.
            Phone.Do("boot");
            Assert.Contains($"#{tomorrow.DayOfYear} ", Phone.Do("alarms"));

            Phone.Do("tap Mehr");
            // Switching reminders off removes both the posted notification and the alarm.
            Phone.Do("set NotificSwitch off");
            Assert.Equal("", Phone.Do("notifications"));
            Assert.DoesNotContain("Lichtblicke - Blatt", Phone.Do("alarms"));
        }

        [Fact]
        public void BackgroundUpdateStoresNewCalendarsAndNotifies()
        {
            Phone.Launch();
            // Only the update alarm is delivered, so the reminder alarms do not fire here.
            RunUpdateReceiver();

            // Calendars 2 and 3 belong to online products and are stored; calendar 1, whose
            // product is offline, is not.
            Assert.Equal(new[] { 2, 3 }, App.Database.GetCalendarsWithChildrenAsync().Result.Select(c => c.id).OrderBy(i => i));
            Assert.Contains("Jetzt installieren und offline lesen", Phone.Do("alarms"));
            Phone.Do("fire");
            // The new-calendar notice is posted with id 500.
            Assert.Contains("notification 500 | Jetzt installieren und offline lesen", Phone.Do("notifications"));
        }

        /// <summary>The service as the app reads it, but with no more than 350 days of a calendar.</summary>
        class FewDaysStore : IDataStore
        {
            readonly OnlineDataStore online = new OnlineDataStore();
            public Task<IEnumerable<Models.Calendar>> GetCalendarsWithProductsAsync() => online.GetCalendarsWithProductsAsync();
            public async Task<IEnumerable<Models.CalendarDay>> GetCalendarDaysAsync(int calendar_id, int limit) => (await online.GetCalendarDaysAsync(calendar_id, limit)).Take(350);
            public Task<Models.CalendarDay> GetFreeCalendarDayAsync(bool forceRefresh = false) => online.GetFreeCalendarDayAsync(forceRefresh);
        }

        /// <summary>Delivers the daily update alarm alone, as its time coming would, and waits until the app is quiet or done holds.</summary>
        static void RunUpdateReceiver(Func<bool> done = null)
        {
            // Sends the alarm's pending intent at once instead of waiting for its time.
            Host.Alarms.Alarms.First(a => a.Operation.Intent.Target.Name == "CalendarUpdateReceiver").Operation.Send();
            Host.Settle(done);
        }

        /// <summary>
        /// Calendar 2's version as the app has stored it.
        /// </summary>
        static int StoredVersion() => Task.Run(() => App.Database.GetCalendarsWithChildrenAsync()).Result.First(c => c.id == 2).version;

        static string UpdateAndReadToday(Func<bool> done = null)
        {
            RunUpdateReceiver(done);
            // Today's title of calendar 2, which shows whether the update replaced the days.
            return Task.Run(() => App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(2, DateTime.Today)).Result.title;
        }

        [Fact]
        public void BackgroundUpdateReplacesPurchasedDaysOnlyWithAFullNewerYear()
        {
            // Version 1 is stored while the service has version 2 of calendar 2, so each update
            // below has a newer calendar to fetch.
            Phone.Launch(() => Phone.InstallPurchased(version: 1));
            var apiUrl = Constants.ApiUrl;
            Constants.ApiUrl = "http://127.0.0.1:9/api";
            Xamarin.Forms.DependencyService.Register<IDataStore, OnlineDataStore>();
            try
            {
                Assert.Contains("Blatt", UpdateAndReadToday());
                Assert.Equal(new[] { 2 }, App.Database.GetCalendarsWithChildrenAsync().Result.Select(c => c.id));
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave later tests without the
                // service.
                Constants.ApiUrl = apiUrl;
            }

            Xamarin.Forms.DependencyService.Register<IDataStore, FewDaysStore>();
            try
            {
                // A newer year with only 350 days must not replace the installed full year.
                Assert.Contains("Blatt", UpdateAndReadToday());
            }
            finally
            {
                // Put back even on failure, since the registration is global.
                Xamarin.Forms.DependencyService.Register<IDataStore, OnlineDataStore>();
            }

            // With the full online store the version 2 days replace the old ones, and the settle
            // waits until the stored version shows it.
            Assert.Equal("<p>Ein guter Hirte</p>", UpdateAndReadToday(() => StoredVersion() == 2));
            Assert.Equal(2, StoredVersion());
        }

        [Fact]
        public void PurchaseThroughTheStoreInstallsTheCalendar()
        {
            // The store will report product "2" as bought, so buying Lichtblicke installs calendar
            // 2.
            Phone.Launch(() => InAppBillingImplementation.TestPurchases.Add(new InAppBillingPurchase { Id = "p2", ProductId = "2", TransactionIdentifier = "t1", State = PurchaseState.Purchased }));
            Phone.Do("tap Kiosk");
            Phone.Do("tap Lichtblicke");
            Assert.Contains("[alert] Installation abgeschlossen", Phone.Do("tap Kalender kaufen"));
            Assert.Contains("[Kalender öffnen]", Phone.Do("tap Alles klar"));

            Assert.Equal("p2", App.Database.GetFirstProductPurchaseAsync(2).Result.purchaseId);
            // The bought calendar becomes the only calendar on the home tab.
            Assert.Equal(new[] { 2 }, FunctionsService.GetHomeCalendarIds());
            // Tomorrow's reminder takes its title from the sample day, without the HTML tags.
            Assert.Contains($"NotificationReceiver #{DateTime.Today.AddDays(1).DayOfYear} Lichtblicke - Ein guter Hirte", Phone.Do("alarms"));
            var home = Phone.Do("tap Heute");
            Assert.Contains("Lichtblicke", home);
            Assert.DoesNotContain("Keine Kalender installiert.", home);
        }

        [Fact]
        public void RestoreFromTheStoreInstallsTheCalendar()
        {
            Phone.Launch(() => InAppBillingImplementation.TestPurchases.Add(new InAppBillingPurchase { Id = "p2", ProductId = "2", TransactionIdentifier = "t2", State = PurchaseState.Purchased }));
            Phone.Do("tap Kiosk");
            Phone.Do("tap Lichtblicke");
            Assert.Contains("[alert] Prima!", Phone.Do("tap Schon gekauft?"));
            // Restoring installs a full year of days, 366 in a leap year.
            Assert.Equal(DateTime.IsLeapYear(Phone.Year) ? 366 : 365, Phone.StoredDays(2));
        }

        [Fact]
        public void ShareSheetByMailAndDoubleTappedParagraphByCopy()
        {
            Phone.Launch();
            Host.WaitFor("Er kennt dich.");
            Assert.Contains("[action sheet] Das \"Tageslese\"-Blatt senden an: [Text kopieren] [SMS senden] [E-Mail senden] [An eine App senden]", Phone.Do("tap {f064}"));
            Phone.Do("tap E-Mail senden");
            // The mail body holds the scripture followed by its reference in brackets.
            Assert.Contains("[email] Zitat aus BRAVOBEX-Kalender App / ", Phone.Output.ToString());
            Assert.Contains("Der Herr ist mein Hirte. (Ps 23,1)", Phone.Output.ToString());

            Assert.Contains("-Abschnitt als Zitat senden an:", Phone.Do("tap Er kennt dich."));
            Phone.Do("tap Text kopieren");
            // The paragraph is copied as plain text: "<p>Er <b>kennt</b> dich.</p>" becomes "Er
            // kennt dich.".
            Assert.Contains("[clipboard] Er kennt dich.", Phone.Output.ToString());
        }

        [Fact]
        public void ReadAllOfTodayAtTheSetSpeedThenStop()
        {
            // Both settings are set before start so the player reads them.
            Phone.Launch(() => { Phone.InstallPurchased(); Preferences.Set(Constants.Sett_AudioSpeed, 2); });
            var today = DateTime.Today;
            Assert.Contains("[{f28b}]", Phone.Do("tap Alle von heute vorlesen"));
            // The audio file is named by the date and calendar id 2.
            Assert.Contains($"[player] {Constants.AudioFilesUrl}/{today:yyyy-MM-dd}_2.mp3 | Blatt {today.DayOfYear}", Phone.Output.ToString());
            // Speed setting 2 plays at 1,2, written with a comma under the de-DE culture that
            // Phone sets.
            Assert.Contains("[player] speed 1,2", Phone.Output.ToString());

            // Tapping the stop button removes it and stops the player.
            Assert.DoesNotContain("{f28b}", Phone.Do("tap {f28b}"));
            Assert.Contains("[player] Stopped", Phone.Output.ToString());
        }

        [Fact]
        public void CalendarViewTipsDatePickerPagingAndClose()
        {
            Phone.Launch(() => Phone.InstallPurchased());
            var view = Phone.Do("tap {f783}");
            Assert.Contains("[alert] Wertvolle Tipps...", view);
            // Closing the tips opens the date picker.
            Assert.Contains("[picker open] date CalendarDatePicker", Phone.Do("tap OK, verstanden!"));

            // Before the date is set, the picker needs tips confirmed; 1 March is sheet 60 in a
            // non-leap year, since day titles follow the day of the year.
            Assert.Contains("Blatt 60", Phone.Do($"set CalendarDatePicker {Phone.Year}-03-01"));
            // Three sheets are loaded around the date; more come at each end.
            Phone.Do("swipe left");
            Assert.Contains("Blatt 62", Phone.Do("swipe left"));
            Phone.Do("swipe right");
            Phone.Do("swipe right");
            Assert.Contains("Blatt 59", Phone.Do("swipe right"));
            Assert.Contains("Blatt 58", Phone.Do("swipe right"));
            // A sheet view that the carousel recycles for another day shows that day alone.
            var carousel = (CarouselView.FormsPlugin.Abstractions.CarouselViewControl)Xamarin.Forms.Platform.Android.Screen.ShownPages().Last().FindByName("Carousel");
            // Setting the content's binding context to 10 March copies what a recycled view gets.
            carousel.Content.BindingContext = Task.Run(() => App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(2, new DateTime(Phone.Year, 3, 10))).Result;
            var recycled = Host.Settle();
            Assert.Contains($"Blatt {new DateTime(Phone.Year, 3, 10).DayOfYear}", recycled);
            Assert.DoesNotContain("Blatt 58", recycled);

            Assert.Contains("tabs: [Heute]", Phone.Do("tap Schließen"));
            // The tips alert comes only on the first opening.
            Assert.DoesNotContain("Wertvolle Tipps", Phone.Do("tap nächster Tag"));
        }

        [Fact]
        public void ReferencesOpenTheWebReaderOrTheInstalledBibleApp()
        {
            Phone.Launch();
            Host.WaitFor("Ps 23,1");
            Phone.Do("tap Ps 23,1");
            // With no Bible app installed the reference opens the web reader at that chapter and
            // verse.
            Assert.Contains("[browser] https://", Phone.Output.ToString());
            Assert.Contains("/Ps-23#v1", Phone.Output.ToString());

            // The Launcher stub reports the olivetree scheme as installed; Launch clears this
            // again for later tests.
            Environment.SetEnvironmentVariable("DALNENIA_DEVICE_APPS", "olivetree");
            Phone.Do("tap Joh 10,11-16");
            Assert.Contains("[launcher] olivetree://bible/John.10.11-16", Phone.Output.ToString());
        }

        [Fact]
        public void ForcedUpdateOfAPurchasedCalendarWithoutSheets()
        {
            // A purchase with no calendar rows makes the kiosk ask for an update before opening.
            Phone.Launch(() => App.Database.DeleteAndInsertPurchaseAsync(new Models.ProductPurchase { product_id = 2, purchaseId = "p1" }).Wait());
            Host.WaitFor("Keine Kalender installiert.");
            Phone.Do("tap Kiosk");
            Assert.Contains("[alert] Aktualisierung?", Phone.Do("tap Öffnen"));
            Phone.Do("tap Ja");
            // Waits until the app has committed the calendar's days.
            Host.Settle(() => Phone.StoredDays(2) > 0);
            // The sheets are read in the background, so the opened view may fill after the screen has settled.
            Phone.Do("tap Öffnen");
            Assert.Contains("Ein guter Hirte", Host.WaitFor("Ein guter Hirte"));
        }

        [Fact]
        public void NoteFromBookmarkEditedListedAndDeleted()
        {
            Phone.Launch(() => { Phone.InstallPurchased(); Preferences.Set(Constants.Sett_InfoCopyShowed, true); });
            var day = DateTime.Today.DayOfYear;
            // The bookmark button opens a note whose title entry starts as the sheet's title.
            Assert.Contains($"entry NoteTitleEntry [Blatt {day}]", Phone.Do("tap {f02e}"));
            Phone.Do("set NoteTitleEntry Mein Gedanke");
            Phone.Do("tap {f303}");
            Phone.Do("set TextEditor Liebe bleibt.");
            Assert.Contains("Liebe bleibt.", Phone.Do("tap Fertig"));
            // The second Fertig closes the note page after the first leaves the editor.
            Phone.Do("tap Fertig");

            Phone.Do("tap Meins");
            Assert.Contains("\"Mein Gedanke\"", Phone.Do("tap ☰"));
            Assert.Contains("Liebe bleibt.", Phone.Do("tap Mein Gedanke"));
            // Deleting the only note shows the empty list's hint.
            Assert.Contains("Links in der Seitenleiste", Phone.Do("tap {f1f8}"));
            Assert.Empty(App.Database.GetAllCalendarDayNotes().Result);
        }

        [Fact]
        public void SettingsAreStoredAndTakeEffect()
        {
            // Reminders start switched off, so no reminder alarm is set until the switch is turned
            // on.
            Phone.Launch(() => { Phone.InstallPurchased(); Preferences.Set(Constants.Sett_NotificStatus, false); });
            Phone.Do("tap Mehr");
            Assert.DoesNotContain("NotificationReceiver", Phone.Do("alarms"));
            Phone.Do("set NotificSwitch on");
            Phone.Do("set NotificTimePicker 06:30");
            // The alarm is set for tomorrow at the chosen time.
            Assert.Contains($"alarm {DateTime.Today.AddDays(1):yyyy-MM-dd} 06:30 NotificationReceiver", Phone.Do("alarms"));

            Phone.Do("set TextSizePicker 0");
            // Size 0 sets the text size 1.5 below the small size.
            Assert.Equal((double)Xamarin.Forms.Application.Current.Resources["GlobalFontSizeText_Small"] - 1.5, Xamarin.Forms.Application.Current.Resources["GlobalFontSizeText"]);
            Phone.Do("set AudioSpeedPicker 0");
            Assert.Contains("[player] speed 0,8", Phone.Output.ToString());

            Environment.SetEnvironmentVariable("DALNENIA_DEVICE_APPS", "olivetree");
            // With external references off the browser is used even though olivetree is installed.
            Phone.Do("set OpenRefsExternSwitch off");
            Phone.Do("tap Heute");
            Phone.Do("tap 1. Joh 4,16");
            Assert.Contains("[browser] ", Phone.Output.ToString());
        }

        [Fact]
        public void MoreMenuButtonsReachTheDevice()
        {
            // All three calendars use product 2, so each is listed as Lichtblicke.
            Phone.Launch(() => { Phone.InstallPurchased(); Phone.InstallPurchased(4); Phone.InstallPurchased(5); });
            var more = Phone.Do("tap Mehr");
            // Built from the AppInfo stub's version and build strings.
            Assert.Contains("Version 1.0 (1)", more);
            Assert.Contains("Dein Gerät: ", more);
            Phone.Do("tap App weiterempfehlen");
            Phone.Do("tap SMS senden");
            Phone.Do("tap Problem melden");
            Phone.Do("tap App bewerten");
            Phone.Do("tap Datenschutzerklärung");
            Phone.Do("tap Systemeinstellungen");
            var output = Phone.Output.ToString();
            // The recommendation SMS has no recipient.
            Assert.Contains("[sms]  / Lade hier die kostenlose BRAVOBEX Kalender-App: https://play.google.com/store/apps/details?id=", output);
            Assert.Contains("[open] mailto:", output);
            Assert.Contains("[browser] https://", output);
            Assert.Contains("[settings] ", output);

            Assert.Contains("- Lichtblicke (off)", Phone.Do("tap Kalender für Heute"));
            // A tap switches the first Lichtblicke entry on.
            Assert.Contains("- Lichtblicke (on)", Phone.Do("tap Lichtblicke"));
            Phone.Do("tap Anwenden");
            Assert.Equal(new[] { 2 }, FunctionsService.GetHomeCalendarIds());

            // Opening the page with three chosen changes nothing; a tap still switches one off.
            Preferences.Set(Constants.Sett_HomeCalendarIds, "2,4,5");
            var chosen = Phone.Do("tap Kalender für Heute");
            Assert.DoesNotContain("[alert]", chosen);
            // Counts "(on)" in the page text: three marks split it into four parts.
            Assert.Equal(3, chosen.Split("(on)").Length - 1);
            Assert.Equal("2,4,5", Preferences.Get(Constants.Sett_HomeCalendarIds, ""));
            Phone.Do("tap Lichtblicke");
            // The tap switches off calendar 2, the first entry, leaving 4 and 5.
            Assert.Equal(new[] { 4, 5 }, FunctionsService.GetHomeCalendarIds());
        }
    }
}
