/*
 * Static helpers behind the app's sharing, audio, Bible-link, note and home-calendar features. The
 * share entry points ask the user for a channel through an action sheet. Each channel method turns
 * either a calendar day or a plain string into text via GetHtmlText, then hands it to the
 * clipboard, SMS, e-mail or the system share sheet. Audio playback toggles between starting a
 * queue of day recordings and stopping, and one shared state-change handler updates a global
 * button resource. Home calendar ids live in preferences as one comma-separated string that
 * GetHomeCalendarIds reads and ChangeHomeCalendarId rewrites.
 */
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using DalneNia.Models;
using DalneNia.ViewModels;
using DalneNia.Views.MyNotes;
using MediaManager;
using Plugin.InAppBilling;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DalneNia.DepServiceInterfaces;
using DalneNia.TextHelper;
using Xamarin.Essentials;
using Xamarin.Forms;
using AngleSharp.Html;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace DalneNia.Services
{
    public static class FunctionsService
    {
        /// <summary>
        /// Set on the first StartStopReadingAsync call so the StateChanged handler is attached to
        /// the shared player only once; without it every call would add another subscription and
        /// each state change would be handled repeatedly.
        /// </summary>
        static bool isPlayerEventInit;

        /// <summary>
        /// When text is given it takes priority over calendarDay for the sheet title, yet the
        /// chosen channel method still receives both and GetHtmlText then prefers calendarDay. With
        /// neither argument, or on cancel, chosen matches no case and nothing is sent.
        /// </summary>
        public async static Task ShareMenu(CalendarDay calendarDay = null, string text = null)
        {
            string chosen = string.Empty;
            string selText = string.Empty;

            if (text != null)
            {
                selText = text.Trim();
                // Always appends "..." to at most the first 17 characters, so a 5-character
                // selection shows as those 5 characters plus "...".
                string trimmedSelText = string.Concat(new string(selText.Take(17).ToArray()), "...");

                chosen = await Application.Current.MainPage.DisplayActionSheet($"\"{trimmedSelText}\"-Abschnitt als Zitat senden an:", "Abbrechen", null, "Text kopieren", "SMS senden", "E-Mail senden", "An eine App senden");
            }
            else if (calendarDay != null)
            {
                chosen = await Application.Current.MainPage.DisplayActionSheet($"Das \"{calendarDay.calendar.product.title}\"-Blatt senden an:", "Abbrechen", null, "Text kopieren", "SMS senden", "E-Mail senden", "An eine App senden");
            }

            switch (chosen)
            {
                case "Text kopieren":
                    await CopyText(calendarDay, selText, null);
                    break;
                case "SMS senden":
                    await SendSms(calendarDay, selText);
                    break;
                case "E-Mail senden":
                    await SendEmail("Zitat aus BRAVOBEX-Kalender App", calendarDay, selText);
                    break;
                case "An eine App senden":
                    await ShareText("Abschnitt senden an:", calendarDay, selText);
                    break;
            }
        }

        /// <summary>
        /// Passes null for the calendar day so each channel sends the text itself, still followed
        /// by the quotation footer that GetHtmlText adds by default.
        /// </summary>
        public async static Task ShareAppMenu(string text)
        {
            string chosen = await Application.Current.MainPage.DisplayActionSheet($"App empfehlen mit: ", "Abbrechen", null, "Link kopieren", "SMS senden", "E-Mail senden", "Mit anderer App senden");

            switch (chosen)
            {
                case "Link kopieren":
                    await CopyText(null, text, null);
                    break;
                case "SMS senden":
                    await SendSms(null, text);
                    break;
                case "E-Mail senden":
                    await SendEmail("BRAVOBEX-Kalender App", null, text);
                    break;
                case "Mit anderer App senden":
                    await ShareText("Senden mit:", null, text);
                    break;
            }
        }

        /// <summary>
        /// Acts as a toggle: if nothing is playing and there are days, it queues one recording per
        /// day in list order and starts playback; otherwise, including an empty list, it stops the
        /// player.
        /// </summary>
        public async static Task StartStopReadingAsync(List<CalendarDay> calendarDays)
        {
            if (!isPlayerEventInit)
            {
                isPlayerEventInit = true;

                CrossMediaManager.Current.StateChanged += Current_StateChanged;
                CrossMediaManager.Current.RetryPlayOnFailed = false;
            }

            if (!CrossMediaManager.Current.IsPlaying() && calendarDays.Any())
            {
                List<MediaManager.Library.MediaItem> mediaItems = new List<MediaManager.Library.MediaItem>();
                foreach (var calendarDay in calendarDays)
                {
                    // Each recording is addressed as the base audio URL, then "/", the day's date,
                    // "_", the calendar id and ".mp3".
                    var item = new MediaManager.Library.MediaItem(Constants.AudioFilesUrl + "/" + calendarDay.date + "_" + calendarDay.calendar_id.ToString() + ".mp3");
                    
                    if (calendarDay.title != null)
                    {
                        // Only literal <p> and </p> are removed from the title; the album then
                        // carries product title and year, which otherwise become the title itself.
                        item.Title = calendarDay.title.Replace("<p>", "").Replace("</p>", "");
                        item.Album = calendarDay.calendar.product.title + " " + calendarDay.calendar.year;
                    }
                    else
                    {
                        item.Title = calendarDay.calendar.product.title + " " + calendarDay.calendar.year;
                    }
                    
                    item.Author = calendarDay.calendar.product.copyrightInfo;

                    mediaItems.Add(item);
                }                                
                await CrossMediaManager.Current.Play(mediaItems);

                // The saved value is an index into AudioSpeeds (default 1), and the speed is
                // applied only after Play has been awaited.
                var audioSpeedIndex = Preferences.Get(Constants.Sett_AudioSpeed, 1);
                var selAudioSpeed = Constants.AudioSpeeds[audioSpeedIndex];
                CrossMediaManager.Current.Speed = selAudioSpeed.Speed;
            }
            else
            {
                await CrossMediaManager.Current.Stop();
            }
        }

        /// <summary>
        /// Player events are marshalled onto the main thread before touching UI; each handled state
        /// replaces the shared "GlobalPlayerButton" resource with the matching variant, so Stopped
        /// and Paused both show the play look. Failed and any unlisted state leave the button
        /// resource as it was.
        /// </summary>
        static void Current_StateChanged(object sender, MediaManager.Playback.StateChangedEventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (e.State == MediaManager.Player.MediaPlayerState.Failed)  // failed
                {                    
                    // The alert is not awaited, so Stop runs right after it is shown.
                    Application.Current.MainPage.DisplayAlert("Abspielen fehlgeschlagen", "Es kann leider keine Onlineverbindung aufgebaut werden. Diese ist für die Audiowiedergabe notwendig.", "OK");
                    CrossMediaManager.Current.Stop();
                }
                else if (e.State == MediaManager.Player.MediaPlayerState.Playing)
                {
                    Application.Current.Resources["GlobalPlayerButton"] = Application.Current.Resources["GlobalPlayerButton_Pause"];
                }
                else if (e.State == MediaManager.Player.MediaPlayerState.Stopped)
                {
                    Application.Current.Resources["GlobalPlayerButton"] = Application.Current.Resources["GlobalPlayerButton_Play"];
                }
                else if (e.State == MediaManager.Player.MediaPlayerState.Buffering)
                {
                    Application.Current.Resources["GlobalPlayerButton"] = Application.Current.Resources["GlobalPlayerButton_Wait"];
                }
                else if (e.State == MediaManager.Player.MediaPlayerState.Loading)
                {
                    Application.Current.Resources["GlobalPlayerButton"] = Application.Current.Resources["GlobalPlayerButton_Loading"];
                }
                else if (e.State == MediaManager.Player.MediaPlayerState.Paused)
                {                    
                    Application.Current.Resources["GlobalPlayerButton"] = Application.Current.Resources["GlobalPlayerButton_Play"];
                }
            }
            );
        }
      

        /// <summary>
        /// The optional button gets visual feedback by fading out over 400 ms and back in over 100
        /// ms once the text is on the clipboard.
        /// </summary>
        public async static Task CopyText(CalendarDay calendarDay = null, string text = null, Button button = null)
        {
            string selText = GetHtmlText(calendarDay, text);

            await Clipboard.SetTextAsync(selText);
            
            if(button != null)
            {
                await button.FadeTo(0, 400);
                await button.FadeTo(1, 100);
            }       
        }

        public async static Task SendSms(CalendarDay calendarDay = null, string text = null)
        {
            string selText = GetHtmlText(calendarDay, text);

            try
            {
                // No recipient is set, so the user picks one in the composer.
                var message = new SmsMessage(selText, string.Empty);
                await Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await Application.Current.MainPage.DisplayAlert("Funktion nicht verfügbar", "Leider unterstützt dieses Gerät die SMS-Funktion nicht.", "OK");
            }
            catch (Exception ex)
            {
                // anderer Fehler
            }
        }

        public async static Task SendEmail(string subject, CalendarDay calendarDay = null, string text = null)
        {
            string selText = GetHtmlText(calendarDay, text);

            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = selText
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                await Application.Current.MainPage.DisplayAlert("Funktion nicht verfügbar", "Leider unterstützt dieses Gerät die E-Mail Funktion nicht.", "OK");
            }
            catch (Exception ex)
            {
                // anderer Fehler

            }
        }

        public async static Task OpenAppUriAsync(string appName, string actionString)
        {
            if (await Launcher.CanOpenAsync(appName + "://"))
            {
                await Launcher.OpenAsync(appName + "://" + actionString);
            }
        }

        /// <summary>
        /// The preference (default true) chooses an external Bible app when its scheme can be
        /// opened; otherwise the reference is rewritten into a web path and opened in the in-app
        /// browser.
        /// </summary>
        public async static Task OpenBibleAsync(string reference)
        {
            bool openExtern = Preferences.Get(Constants.Sett_OpenRefsExternStatus, true);

            if (openExtern && await Launcher.CanOpenAsync("olivetree://bible/"))
            {
                // Each book entry's Item3 text is replaced by its Item1 plus a dot, walking the
                // list in reverse order.
                foreach (var item in BibleBook.Books.AsEnumerable().Reverse())
                {
                    reference = reference.Replace(item.Item3, item.Item1 + ".");
                }

                reference = reference.Replace(",", ".");
                reference = Regex.Replace(reference, @"\s", string.Empty);

                string url = "olivetree://bible/" + reference;
                await Launcher.OpenAsync(url);
            }
            else
            {
                // Trace for "1. Mose 2,3-5": "-5" is removed, no dot is directly followed by
                // digits, ". " becomes "-", the remaining space becomes "-" and the comma "#v",
                // giving "1-Mose-2#v3".
                reference = Regex.Replace(reference, @"(-)(\d{1,3})", string.Empty);
                reference = Regex.Replace(reference, @"(\.)(\d{1,3})", string.Empty);
                reference = Regex.Replace(reference, @"\s", " ");
                reference = reference.Replace(". ", "-");
                reference = reference.Replace(" ", "-");
                reference = reference.Replace(",", "#v");

                // Lower-case umlauts are transliterated for the URL path; upper-case ones are left
                // as they are.
                reference = reference.Replace("ü", "ue");
                reference = reference.Replace("ö", "oe");
                reference = reference.Replace("ä", "ae");

                string url = "https://scripture-reader.example/bible/" + reference;
                await OpenBrowser(url);
            }
        }

        public async static Task ShareText(string title, CalendarDay calendarDay = null, string text = null)
        {
            string selText = GetHtmlText(calendarDay, text);

            await Share.RequestAsync(new ShareTextRequest
            {
                Text = selText,
                Title = title
            });
        }
        /// <summary>
        /// Opens the page in the system-preferred browser as a page sheet with fixed toolbar and
        /// control colours and the page title shown.
        /// </summary>
        public async static Task OpenBrowser(string url)
        {
            try
            {
                BrowserLaunchOptions browserLaunchOptions = new BrowserLaunchOptions()
                {
                    Flags = BrowserLaunchFlags.PresentAsPageSheet,
                    PreferredControlColor = Color.FromHex("#FFC109"),
                    TitleMode = BrowserTitleMode.Show,
                    LaunchMode = BrowserLaunchMode.SystemPreferred,
                    PreferredToolbarColor = Color.FromHex("#444444"),

                };
                await Xamarin.Essentials.Browser.OpenAsync(url, browserLaunchOptions);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens the note editor for a day modally, loading the stored note or, if none exists,
        /// starting a new one linked to the day's calendar, date and calendar id.
        /// </summary>
        public async static Task SaveCalendarDayNote(CalendarDay calendarDay, INavigation navigation)
        {
            var calendarDayNote = await App.Database.GetCalendarDayNote(calendarDay, true);

            if (calendarDayNote == null)
            {
                calendarDayNote = new CalendarDayNote
                {
                    calendar = calendarDay.calendar,
                    calendarDay_date = calendarDay.date,
                    calendar_id = calendarDay.calendar_id,
                };

                if (!string.IsNullOrEmpty(calendarDay.title))
                {
                    // The non-greedy pattern removes each tag separately, so "<p>Psalm
                    // <b>23</b></p>" becomes "Psalm 23".
                    calendarDayNote.noteTitle = Regex.Replace(calendarDay.title, "<.*?>", string.Empty);
                }
            }


            var myDayNotePageVM = new MyNotesPageDetailViewModel(calendarDayNote);
            var myNotesPageDetail = new MyNotesPageDetail(myDayNotePageVM);

            var navpage = new NavigationPage(myNotesPageDetail)
            {
                Style = (Style)Application.Current.Resources["GlobalDefaultNavigationPage"]
            };

            // Applies only on iOS, where the modal is shown as a page sheet; other platforms
            // ignore this setting.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(navpage.On<Xamarin.Forms.PlatformConfiguration.iOS>(), Xamarin.Forms.PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.PageSheet);
            await navigation.PushModalAsync(navpage, true);
        }

        /// <summary>
        /// Turns the given button into a note icon whose colour shows whether a note exists for the
        /// day (accent colour) or not (defaultColor); tapping it opens the note editor via
        /// SaveCalendarDayNote. The colour is set only here, when the button is generated.
        /// </summary>
        public async static Task GenerateCalendarDayNoteButton(CalendarDay calendarDay, INavigation navigation, Button button, Color defaultColor)
        {
            var calendarDayNote = await App.Database.GetCalendarDayNote(calendarDay, false);

            button.FontFamily = UISheetGenerator.IconFont;
            button.Text = "\uF02E";
            button.BackgroundColor = Color.Transparent;

            if (calendarDayNote == null)
            {
                button.TextColor = defaultColor;
            }
            else
            {
                button.TextColor = (Color)Application.Current.Resources["GlobalColorAccent"];
            }
            button.Command = new Command(async () =>
            {
                await SaveCalendarDayNote(calendarDay, navigation);
            });
        }

        /// <summary>
        /// A calendar day wins over text; with neither, an empty string goes through the HTML step.
        /// The result is the HTML body rendered through MyMarkupFormatter, followed by two line
        /// breaks and the quotation footer unless isQuotation is false.
        /// </summary>
        public static string GetHtmlText(CalendarDay calendarDay = null, string text = null, bool isQuotation = true)
        {
            string selText = string.Empty;

            if(calendarDay != null)
            {
                if (calendarDay.text != null)
                {
                    // Trims the day's text on the model itself, so the caller's object is changed
                    // too.
                    calendarDay.text = calendarDay.text.Trim();
                }

                string titleNewLine = Environment.NewLine;
                if (!string.IsNullOrEmpty(calendarDay.title))
                {
                    // A title is framed by blank lines; without one only a single line break
                    // separates the scripture line from the text.
                    titleNewLine = Environment.NewLine + Environment.NewLine + calendarDay.title + Environment.NewLine + Environment.NewLine;
                }

                

                // Both parsing the date and its month name follow the current culture, so in a
                // German culture "2021-03-05" becomes "5. März 2021".
                selText = DateTime.Parse(calendarDay.date).ToString("d. MMMM yyyy") + Environment.NewLine + calendarDay.scripture + " (" + calendarDay.reference + ")" + titleNewLine + calendarDay.text;
            }
            else if(text != null)
            {
                selText = text.Trim();
            }




            // HTML ZEICHEN ERSETZEN
            var parser = new HtmlParser();
            
            var document = parser.ParseDocument(selText);
            var myFormatter = new MyMarkupFormatter();
            // The text is parsed as an HTML document and only its body is serialized, with
            // MyMarkupFormatter deciding how the tags and entities are written out.
            string content = AngleSharp.FormatExtensions.ToHtml(document.Body, myFormatter);

            if (isQuotation)
            {
                return content + Environment.NewLine + Environment.NewLine + "Zitiert mit der BRAVOBEX Kalender-App";
            }
            else
            {                
                return content;
            }
        }
        
     

        /// <summary>
        /// Wraps text in double quotes and, when longer than maxLength, keeps maxLength - 1
        /// characters plus "...": "abcdef" with maxLength 4 gives "abc..." in quotes.
        /// </summary>
        public static string GetSubstrIfLength(string text, int maxLength)
        {
            if (text.Length > maxLength)
            {
                return "\"" + text.Substring(0, maxLength - 1) + "...\"";
            }
            else
            {
                return "\"" + text + "\"";
            }
        }


        /// <summary>
        /// Returns a list of calendar ids that are selected for display on the main page.
        /// </summary>
        /// <returns></returns>
        public static List<int> GetHomeCalendarIds()
        {
            var ids = new List<int>();

            if (Preferences.ContainsKey(Constants.Sett_HomeCalendarIds))
            {
                var idsString = Preferences.Get(Constants.Sett_HomeCalendarIds, "");

                // Pieces that do not parse as int, such as empty ones, are skipped and duplicates
                // collapsed, so "3,,7,3" yields [3, 7]; a missing key yields an empty list.
                var splitIds = idsString.Split(',', StringSplitOptions.None);

                foreach(var id in splitIds)
                {
                    if(int.TryParse(id, out int parsed))
                    {
                        ids.Add(parsed);
                    }
                }
            }

            return ids.Distinct().ToList();
        }


        /// <summary>
        /// Adds or remove a calendar id from the calendars that are displayed on the main page. Returns false if the selection failed.
        /// </summary>
        /// <param name="calendar_id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ChangeHomeCalendarId(int calendar_id, bool value)
        {
            // Removing an id that is not present still returns true and rewrites the same list.
            // Adding is allowed only while fewer than Max_CalendarsToShow ids are stored; an id
            // already present is appended again, takes a slot in that count and is collapsed on
            // the next read.
            var ids = GetHomeCalendarIds();

            if (!value)
                ids = ids.Where(i => i != calendar_id).ToList();
            else if (ids.Count() <= Constants.Max_CalendarsToShow - 1)
                ids.Add(calendar_id);
            else
                return false;

            var newIdsString = String.Join<int>(',', ids);

            // Ids are joined back with commas, e.g. [3, 7] becomes "3,7".
            Preferences.Set(Constants.Sett_HomeCalendarIds, newIdsString);
            return true;
        }

    }
}
