/*
 * Shows one calendar's detail page: a rotating image carousel, a purchase and restore flow, a
 * short list of topics taken from the calendar's days, and padding that follows the carousel
 * height and iOS safe areas. The constructor builds the view model from the given calendar and
 * binds to it. Both purchase handlers check and set the model's IsBusy flag, so a second tap does
 * nothing while a flow runs. The image rotation is a chain of delayed calls tied to a cancellation
 * source that is cancelled when the page is left and replaced when it appears again.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DalneNia.CalendarHelper;
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.ViewModels;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Console = System.Console;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarDetailPage : ContentPage
    {
        /// <summary>
        /// Built once in the constructor and used as BindingContext; every handler reads the
        /// calendar and the busy flag from it.
        /// </summary>
        CalendarDetailViewModel viewModel;
        /// <summary>
        /// A cancelled source cannot be reset, so OnAppearing replaces it. Each rotation chain
        /// keeps the token it started with, so an old chain still stops after a new source exists.
        /// </summary>
        CancellationTokenSource imageRotation = new CancellationTokenSource();

        public CalendarDetailPage(Calendar calendar)
        {
            InitializeComponent();

            viewModel = new CalendarDetailViewModel(calendar);
            BindingContext = viewModel;

            // Check purchase state
            _ = Task.Run(viewModel.UpdateCalendarPurchaseState);
            // Starts the rotation, which runs while the page is shown. Each call waits the given
            // delay, advances the carousel and starts the next call. Any exception ends the loop,
            // since the catch does not recurse.
            _ = ShowImageAfter(5000, imageRotation.Token);
            // Registered only here and not in OnAppearing, so the scroll handler is attached once
            // per page instance.
            AddScrollListener();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The rotation stopped when the page was left starts again.
            if (imageRotation.IsCancellationRequested)
            {
                imageRotation = new CancellationTokenSource();
                _ = ShowImageAfter(5000, imageRotation.Token);
            }

            // Topics are loaded only while the stack holds at most one child, so labels added on
            // an earlier appearance keep a later one from adding them again.
            if (TopicsStackL.Children.Count <= 1)
            {
                _ = AddTopicsAsync();
            }
        }

        protected override void OnDisappearing()
        {
            // Stops running carousel animations and the image rotation when the page is left.
            ImagesCarousel.CancelAnimations();
            imageRotation.Cancel();
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Both run on every size change, so side padding follows rotation and safe-area
            // changes, and the content offset tracks the carousel's current height.
            SetSafeBorders();
            SetContentHeight();
        }

        private async void OpenCalendar_ClickedAsync(object sender, EventArgs args)
        {
            var now = DateTime.Now;
            // Opens today's month and day inside the calendar's year. For year 2024 on 5 March,
            // the date is 2024-03-05; 29 February becomes 28 February in a year without it.
            var date = new DateTime(viewModel.Calendar.year, now.Month, Math.Min(now.Day, DateTime.DaysInMonth(viewModel.Calendar.year, now.Month)));

            var result = await HandleCalendarHelper.OpenCalendarPushAsync(this, viewModel.Calendar, date, false);

            // A false result leads to asking about and forcing an update of the calendar's days,
            // with IsBusy set so the busy state shows while that runs.
            if (!result)
            {
                // Calendar day could not be opend -> maybe outdated?

                viewModel.IsBusy = true;
                await HandleCalendarHelper.AskAndForceCalendarDayUpdate(this, viewModel.DataStore, viewModel.Calendar);
                viewModel.IsBusy = false;
            }
        }

        private async void OnPurchase_ClickedAsync(object sender, EventArgs args)
        {
            if (!viewModel.IsBusy)
            {
                viewModel.IsBusy = true;
                // The numeric product_id as a string is the store product id; the restore handler
                // matches store purchases against the same form.
                var productId = viewModel.Calendar.product_id.ToString();
                var result = await PurchaseService.PurchaseProduct(productId, this);

                if (result)
                {
                    // Save all days for this calendar
                    bool daysArePresent = await viewModel.SaveAllCalendarDays();
                    // If saving the days fails, the calendar is not announced and its purchase
                    // state is not refreshed; only the failure alert is shown.
                    if(daysArePresent)
                    {
                        // Announce new calendar
                        MessagingCenter.Send(string.Empty, Constants.Msg_AddCalendar);
                        await viewModel.UpdateCalendarPurchaseState();
                        viewModel.UpdateHomeCalendars();
                        _ = NotificationService.SetNewNotificationsDefaultAsync();
                        var message = "Dein Kalender wurde installiert. Navigiere nun zurück zum \"Heute\"-Tab. Dort werden tägliche Blättchen deiner Kalender zusammengefasst.";
                        await DisplayAlert("Installation abgeschlossen", message, "Alles klar!");
                    } else
                    {
                        await DisplayAlert("Installation nicht erfolgreich", "Leider kann der Kalender aktuell nicht heruntergeladen werden. Bitte versuche es später erneut.", "OK");
                    }
                }

                // Reached after a failed or cancelled purchase as well, so the busy flag is
                // cleared on every path that returns normally.
                viewModel.IsBusy = false;
            }
        }

        private async void OnRePurchase_ClickedAsync(object sender, EventArgs args)
        {
            if (!viewModel.IsBusy)
            {
                viewModel.IsBusy = true;
                
                string productId = viewModel.Calendar.product_id.ToString();
                var allPurchases = await PurchaseService.GetPurchasedProducts(this);
                // Find returns null when no purchase has this product id, which selects the last
                // branch below.
                var purchased = allPurchases.Find(i => i.ProductId.Equals(productId));

                // Only a purchase in the Purchased state is acknowledged; a match in any other
                // state gets the not-yet-completed alert with its state shown.
                if (purchased != null && purchased.State == PurchaseState.Purchased)
                {
                    var success = await PurchaseService.AcknowledgePurchaseAsync(purchased.TransactionIdentifier);

                    if (success)
                    {
                        // Save purchase locally
                        var dbPurchase = new ProductPurchase()
                        {
                            product_id = Int32.Parse(productId),
                            purchaseId = purchased.Id,
                            purchaseToken = purchased.PurchaseToken
                        };
                        // The purchase id and token are stored locally before the days are saved.
                        await App.Database.DeleteAndInsertPurchaseAsync(dbPurchase);
                        
                        // Save all days for this calendar
                        bool daysArePresent = await viewModel.SaveAllCalendarDays();
                        // Unlike the purchase handler, no alert is shown when saving the days
                        // fails here.
                        if (daysArePresent)
                        {
                            // Announce new calendar
                            MessagingCenter.Send(string.Empty, Constants.Msg_AddCalendar);
                            await viewModel.UpdateCalendarPurchaseState();
                            viewModel.UpdateHomeCalendars();
                            _ = NotificationService.SetNewNotificationsDefaultAsync();
                            var message = "Dein Kalender wurde installiert. Navigiere nun zurück zum \"Heute\"-Tab. Dort werden tägliche Blättchen deiner Kalender zusammengefasst.";
                            await DisplayAlert("Prima!", message, "Alles klar!");
                        }
                    }
                    else
                    {
                        await DisplayAlert("Fehler", "Dein Kauf konnte nicht bestätigt werden." + Environment.NewLine + Environment.NewLine + "Versuche es erneut.", "OK");
                    }
                }
                else if (purchased != null)
                {
                    await DisplayAlert("Fehler", $"Dein Kauf wurde noch nicht abgeschlossen. Warte bis du eine Bestätigung erhältst und versuche es dann erneut. Status: {purchased?.State}" + Environment.NewLine + Environment.NewLine + "Du hast eine Frage dazu? Schreib uns eine Mail an: info@calendar-app.example", "OK");
                }
                else
                {
                    await DisplayAlert("Sorry, da stimmt was nicht", $"Du musst diesen Kalender bereits einmal per App erworben haben, um ihn nun kostenfrei laden zu können."+ Environment.NewLine + Environment.NewLine+"Du hast eine Frage dazu? Schreib uns eine Mail an: info@calendar-app.example", "OK");
                }

                viewModel.IsBusy = false;
            }

        }

        private async Task ShowImageAfter(int duration, CancellationToken token)
        {
            // The delay is not given the token, so a cancelled chain still waits the full duration
            // before the check below ends it.
            await Task.Delay(duration);
            if (token.IsCancellationRequested)
            {
                return;
            }

            try
            {
                int currentPos = ImagesCarousel.Position;
                // With three images and position 2, 3 > 3 is false and the carousel wraps to
                // position 0; at position 1 it moves to 2.
                if (viewModel.Calendar.imageSet.Count > currentPos+1)
                {
                    ImagesCarousel.Position = currentPos + 1;
                    _ = ShowImageAfter(duration, token);
                }
                else
                {
                    ImagesCarousel.Position = 0; //  scroll back to first image
                    _ = ShowImageAfter(duration, token);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async Task AddTopicsAsync()
        {
            // Up to 100 days are fetched as candidates for the topic list.
            List<CalendarDay> days = await viewModel.GetCalendarDays(100);

            if (days.Count >= 1)
            {
                int count = 1;
                // count starts at 1 and the loop stops once it reaches 15, so at most 14 labels
                // are added, numbered 1 to 14.
                for (int i = 0; i < days.Count && count < 15; i++)
                {
                    string title = days[i].title;
                    // Only titles of 11 to 29 characters without an opening parenthesis are used;
                    // null, short or long titles are skipped.
                    if (title != null && title.Length > 10 && title.Length < 30 && !title.Contains("("))
                    {
                        // seems to be a correct title
                        var label = new Label();
                        // The non-greedy pattern removes each tag separately, so "<b>Winter</b>
                        // walks" as the third topic becomes "3. Winter walks".
                        label.Text = $"{count}. {Regex.Replace(title, "<.*?>", string.Empty)}";
                        label.TextColor = Color.Black;
                        TopicsStackL.Children.Add(label);
                        count++;
                    }
                }

                // Show stack with scale animation
                TopicsStackL.Scale = 0;
                TopicsStackL.IsVisible = true;
                _ = TopicsStackL.ScaleTo(1, 250);
            }
        }

        public void AddScrollListener()
        {
            // Fade the image while
            // scrolling content
            ContentScrollV.Scrolled += (sender, e) =>
            {
                if(e.ScrollY < 300)
                {
                    // fade image
                    var opacity = 1-(e.ScrollY/80);
                    if (opacity < 0.3) opacity = .3;
                    ImagesCarousel.Opacity = opacity;
                }
            };
        }

        public void SetContentHeight()
        {
            double h = ImagesCarousel.Height;
            // The top padding equals the carousel's height, so the content starts below the image
            // and scrolls up over it.
            ContentStackL.Padding = new Thickness(0,h,0,0);
        }

        public void SetSafeBorders()
        {
            var margin = 15;
            var result = new Thickness(margin);
            // On iOS these are the safe-area insets of the page; they are compared only for left
            // and right.
            var newMargin = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());

            // Each side defaults to 15. A left inset of 44 becomes the left padding, while top and
            // bottom stay at 15.
            if (newMargin.Left > margin)
                result.Left = newMargin.Left;
            if (newMargin.Right > margin)
                result.Right = newMargin.Right;

            // The same computed thickness is applied to all five sections so their text lines up
            // horizontally.
            HeaderGrid.Padding = result;
            ProductTextStackL.Padding = result;
            InfoTextStackL.Padding = result;
            TopicsStackL.Padding = result;
            ForewordStackL.Padding = result;
        }
    }
}
