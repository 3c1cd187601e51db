/*
 * These tests pin down shared service and converter behaviour. They cover turning a calendar day's
 * HTML into shareable plain text, sending Bible references to an installed reader app or a web
 * page, finding references in free text, capping the home calendar list at three, and how the
 * binding converters read their parameter. Preferences, the recorded phone output and a process
 * environment variable are shared state, so each test sets what it depends on before acting.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.ValueConverters;
using Xamarin.Essentials;
using Xunit;

namespace DalneNia.Tests
{
    public class RuleTests
    {
        [Fact]
        public void SheetBecomesPlainTextWithQuotationLine()
        {
            // The ISO date must come out as a German long date, and the markup in text must be
            // stripped.
            var day = new CalendarDay { date = "2026-03-05", scripture = "Gott ist Liebe.", reference = "1. Joh 4,16", title = "Titel", text = "<p>Erster <b>Satz</b>.</p><ul><li>Eins</li></ul>" };

            var text = FunctionsService.GetHtmlText(day);

            Assert.Contains("5. März 2026", text);
            Assert.Contains("Gott ist Liebe. (1. Joh 4,16)", text);
            // The blank line sets the body off from the quotation line, and the closing paragraph
            // followed by the list item yields three line breaks before "Eins".
            Assert.Contains("\n\nErster Satz.\n\n\nEins", text);
            Assert.EndsWith(Environment.NewLine + Environment.NewLine + "Zitiert mit der BRAVOBEX Kalender-App", text);
            // With no day and false, only the given string is handled: the entity is decoded,
            // surrounding spaces are trimmed, and no header or footer is added.
            Assert.Equal("a & b", FunctionsService.GetHtmlText(null, "  a &amp; b ", false));
        }

        [Fact]
        public void ReferencesOpenTheBibleAppWhenInstalledAndAllowedElseTheWebReader()
        {
            // The output buffer is shared, so clearing it keeps launches from other runs out of
            // the assertions.
            Phone.Output.GetStringBuilder().Clear();
            Preferences.Set(Constants.Sett_OpenRefsExternStatus, true);
            // This variable stands for the apps installed on the device.
            Environment.SetEnvironmentVariable("DALNENIA_DEVICE_APPS", "olivetree");
            FunctionsService.OpenBibleAsync("1. Joh 4,7.8").Wait();
            FunctionsService.OpenBibleAsync("Joh 3,16-18").Wait();
            // The app is still installed, but the disabled setting forces the browser, and only
            // the first verse of "1.3" becomes the anchor.
            Preferences.Set(Constants.Sett_OpenRefsExternStatus, false);
            FunctionsService.OpenBibleAsync("1. Mose 1,1.3").Wait();
            // With no app installed, even the enabled setting falls back to the browser, and "Röm"
            // is spelled "Roem" in the path.
            Environment.SetEnvironmentVariable("DALNENIA_DEVICE_APPS", null);
            Preferences.Set(Constants.Sett_OpenRefsExternStatus, true);
            FunctionsService.OpenBibleAsync("Röm 12,12").Wait();

            var output = Phone.Output.ToString();
            Assert.Contains("[launcher] olivetree://bible/1Jn.4.7.8", output);
            Assert.Contains("[launcher] olivetree://bible/John.3.16-18", output);
            Assert.Contains("[browser] https://scripture-reader.example/bible/1-Mose-1#v1", output);
            Assert.Contains("[browser] https://scripture-reader.example/bible/Roem-12#v12", output);
        }

        [Fact]
        public void ReferencePatternFindsEachReferenceWhole()
        {
            // Each match must keep numbered book prefixes, verse lists, ranges and chapter-only
            // references whole, stopping at "·", ";" and "und".
            var found = Regex.Matches("Lies 1. Mose 1,1.3 · Joh 3,16-18; Ps 23 und 1. Joh 4,7", BibleBook.GetBibleVersePattern()).Select(m => m.Value);

            Assert.Equal(new[] { "1. Mose 1,1.3", "Joh 3,16-18", "Ps 23", "1. Joh 4,7" }, found);
            Assert.Empty(Regex.Matches("Kam 3 Mann", BibleBook.GetBibleVersePattern()));
        }

        [Fact]
        public void AtMostThreeHomeCalendars()
        {
            // The non-numeric entry is dropped and the duplicate collapsed, leaving only 4.
            Preferences.Set(Constants.Sett_HomeCalendarIds, "4,x,4");
            Assert.Equal(new[] { 4 }, FunctionsService.GetHomeCalendarIds());
            Assert.True(FunctionsService.ChangeHomeCalendarId(5, true));
            Assert.True(FunctionsService.ChangeHomeCalendarId(6, true));
            // The list already holds 4, 5 and 6, so a fourth id is refused.
            Assert.False(FunctionsService.ChangeHomeCalendarId(7, true));
            Assert.True(FunctionsService.ChangeHomeCalendarId(5, false));
            Assert.Equal(new[] { 4, 6 }, FunctionsService.GetHomeCalendarIds());

            var detail = new ViewModels.CalendarDetailViewModel(new Models.Calendar { id = 9 });
            FunctionsService.ChangeHomeCalendarId(8, true);
            detail.UpdateHomeCalendars();
            // Before the update the list is 4, 6, 8; adding 9 pushes out the oldest entry so three
            // remain.
            Assert.Equal(new[] { 6, 8, 9 }, FunctionsService.GetHomeCalendarIds());
        }

        [Fact]
        public void ConvertersFollowTheirParameter()
        {
            var culture = CultureInfo.InvariantCulture;
            Assert.Equal(false, new BoolNegatorConverter().Convert(true, null, null, culture));
            var purchases = new System.Collections.Generic.List<ProductPurchase> { new ProductPurchase() };
            Assert.Equal(true, new ListToBoolConverter().Convert(purchases, null, "1", culture));
            // "0" inverts the check, so a non-empty list gives false and a null list gives true.
            Assert.Equal(false, new ListToBoolConverter().Convert(purchases, null, "0", culture));
            Assert.Equal(true, new ListToBoolConverter().Convert(null, null, "0", culture));
            Assert.Equal(true, new StringToBoolConverter().Convert("abc", null, null, culture));
            // The same inversion applies to strings: an empty string with "0" gives true.
            Assert.Equal(true, new StringToBoolConverter().Convert("", null, "0", culture));
            Assert.Equal(false, new StringToBoolConverter().Convert(null, null, "1", culture));
            Assert.Equal(false, new NullToBoolConverter().Convert(null, null, null, culture));
        }
    }
}
