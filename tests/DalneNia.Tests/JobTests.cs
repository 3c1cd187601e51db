using System;
using System.Linq;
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
            Phone.Launch(() => Preferences.Set(Constants.Sett_TextSize, 2));
            var screen = Host.WaitFor("Tipp: Wenn du diesen Kalender installierst");

            Assert.Contains("tabs: [Heute] | Meins | Mehr", screen);
            Assert.Contains("Keine Kalender installiert.", screen);
            Assert.Contains("Der Herr ist mein Hirte.", screen);
            Assert.Equal(23d, Xamarin.Forms.Application.Current.Resources["GlobalFontSizeText"]);
        }

        [Fact]
        public void KioskListsOnlineCalendarsByYearAndBuyingUnpaidIsCanceled()
        {
            Phone.Launch();
            var kiosk = Phone.Do("tap Kiosk");
            Assert.Contains($"# Kalenderjahr {Phone.Year}\n  - Lichtblicke", kiosk.Replace("\r", ""));
            Assert.True(kiosk.IndexOf($"# Kalenderjahr {Phone.Year}") < kiosk.IndexOf($"# Kalenderjahr {Phone.Year - 1}"));
            Assert.DoesNotContain("Tageslese", kiosk);

            Assert.Contains("1. Ein guter Hirte", Phone.Do("tap Lichtblicke"));
            Assert.Contains("[alert] Abbruch: Der Kauf wurde abgebrochen. Status: Canceled", Phone.Do("tap Kalender kaufen"));
            Phone.Do("tap OK");
            Assert.Contains("[alert] Sorry, da stimmt was nicht", Phone.Do("tap Schon gekauft?"));
        }

        [Fact]
        public void RemindersFireBootAndSwitchOff()
        {
            Phone.Launch(() => Phone.InstallPurchased());
            var tomorrow = DateTime.Today.AddDays(1);
            Assert.Contains($"NotificationReceiver #{tomorrow.DayOfYear} Lichtblicke - Blatt {tomorrow.DayOfYear}", Phone.Do("alarms"));

            Phone.Do("fire");
            Assert.Contains($"notification {tomorrow.DayOfYear} | Lichtblicke - Blatt {tomorrow.DayOfYear} | Bleibt in der Liebe. | Tägliche Lese", Phone.Do("notifications"));

            Phone.Do("boot");
            Assert.Contains($"#{tomorrow.DayOfYear} ", Phone.Do("alarms"));

            Phone.Do("tap Mehr");
            Phone.Do("set NotificSwitch off");
            Assert.Equal("", Phone.Do("notifications"));
        }

        [Fact]
        public void BackgroundUpdateStoresNewCalendarsAndNotifies()
        {
            Phone.Launch();
            var update = Host.Alarms.Alarms.First(a => a.Operation.Intent.Target.Name == "CalendarUpdateReceiver");
            update.Operation.Send();
            Host.Settle();

            Assert.Equal(new[] { 2, 3 }, App.Database.GetCalendarsWithChildrenAsync().Result.Select(c => c.id).OrderBy(i => i));
            Assert.Contains("Jetzt installieren und offline lesen", Phone.Do("alarms"));
            Phone.Do("fire");
            Assert.Contains("notification 500 | Jetzt installieren und offline lesen", Phone.Do("notifications"));
        }
    }
}
