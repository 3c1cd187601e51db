/*
 * Shows the view model's list of calendars and turns button taps and item selections into
 * navigation. The list loads when the page appears with it empty, and again whenever an
 * add-calendar message is published through MessagingCenter. Selecting an item, pressing purchase,
 * or confirming the download alert pushes a CalendarDetailPage for that calendar. Pressing open
 * shows the calendar at today's date in the calendar's year, and if that fails, offers a forced
 * day update while the view model is marked busy. The list's margin follows the iOS safe-area
 * insets on every size change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalneNia.Models;
using DalneNia.Views;
using DalneNia.ViewModels;
using System.Collections.Generic;
using DalneNia.Services;
using Plugin.InAppBilling;
using System.Linq;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarsPage : ContentPage
    {
        private ViewModels.CalendarsViewModel viewModel;

        public CalendarsPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new CalendarsViewModel();

            // The message's sender is typed as string, and its content is ignored; any such
            // message triggers a full reload.
            MessagingCenter.Subscribe<string>(this, Constants.Msg_AddCalendar, (message) => {
              viewModel.LoadCalendarsCommand.Execute(null);
            });
        }

      protected override void OnAppearing()
      {
          base.OnAppearing();
          // Loading only when empty keeps returning from a detail page from reloading the list
          // each time.
          if (viewModel.Calendars.Count == 0)
          {
              viewModel.LoadCalendarsCommand.Execute(null);
          }
      }

      protected override void OnDisappearing()
      {
          base.OnDisappearing();
      }

      protected override void OnSizeAllocated(double width, double height)
      {
          base.OnSizeAllocated(width, height);
          SetSafeBorders();
      }

      async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
      {
          // Clearing the selection below raises this event again with null, which this check
          // ignores.
          if (args.SelectedItem == null)
              return;

          DalneNia.Models.Calendar calendar = args.SelectedItem as Calendar;
          CalendarDetailPage calendarDetailsPage = new CalendarDetailPage(calendar);
          await Navigation.PushAsync(calendarDetailsPage);

          // Manually deselect item.
          if (ItemsListView?.SelectedItem != null)
              ItemsListView.SelectedItem = null;
      }

        async void OnPurchase_Clicked(object sender, EventArgs args)
        {
            var btn = sender as Button;
            DalneNia.Models.Calendar calendar = btn.BindingContext as Calendar;

            if (calendar == null)
                return;

            CalendarDetailPage calendarDetailsPage = new CalendarDetailPage(calendar);
            await Navigation.PushAsync(calendarDetailsPage);
        }

        async void OnOpen_Clicked(object sender, EventArgs args)
        {
            var btn = sender as Button;
            DalneNia.Models.Calendar calendar = btn.BindingContext as Calendar;

            if (calendar == null)
            {
                return;
            }

            DateTime date = DateTime.Now;
            // Keeps today's month and day but moves them into the calendar's year, clamping the
            // day to that month's length; for example Feb 29 2024 with a 2023 calendar gives
            // DaysInMonth = 28, so Feb 28 2023 instead of an invalid date.
            DateTime now = new DateTime(calendar.year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(calendar.year, date.Month)));
            bool success = await DalneNia.CalendarHelper.HandleCalendarHelper.OpenCalendarPushAsync(this, calendar, now, false);
            if (!success)
            {
                // Busy is raised only around the forced update, not around the first open attempt.
                viewModel.IsBusy = true;
                await DalneNia.CalendarHelper.HandleCalendarHelper.AskAndForceCalendarDayUpdate(this, viewModel.DataStore, calendar);
                viewModel.IsBusy = false;
            }
        }

        async void ShowDownloadInfo(object sender, EventArgs args)
        {
            var btn = sender as Button;
            Calendar calendar = (Calendar)btn.BindingContext;

            var message = String.Format("Dieser \"{0}\"-Kalender ist aus dem Jahr {1}. Trotzdem: Wenn du ihn jetzt installierst, füllt sich deine \"Heute\"-Übersicht jeden Tag um weitere, schöne Gedankenanstöße.{2}Und das auch in den folgenden Jahren!", calendar.product.title, calendar.year, Environment.NewLine);
            // DisplayAlert returns true only for the first button, the price offer, which leads to
            // the detail page.
            var success = await DisplayAlert("Rückblick", message, String.Format("Für {0} € sichern", calendar.product?.price), "Alles klar!");
            if (success)
            {
                CalendarDetailPage calendarDetailsPage = new CalendarDetailPage(calendar);
                await Navigation.PushAsync(calendarDetailsPage);
            }
        }

        async void AddItem_Clicked(object sender, EventArgs e)
        {
            // Skips repeated taps while a purchase query is still running.
            if (viewModel.IsBusy)
                return;

            viewModel.IsBusy = true;

            List<InAppBillingPurchase> purchases = await PurchaseService.GetPurchasedProducts(this);

            viewModel.IsBusy = false;

            // Purchases are only written to the console; the list itself is not changed here.
            foreach (InAppBillingPurchase purchase in purchases)
                Console.WriteLine("Gekauft: " + purchase.ProductId);
        }

      public void SetSafeBorders()
      {
          // Top and bottom stay 0; only horizontal insets are applied, so insets of 44 left and 44
          // right give a margin of (44, 0, 44, 0).
          Thickness padding = new Thickness(0);

          Thickness safeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
          if (safeArea.Left > padding.Left)
              padding.Left = safeArea.Left;
          if (safeArea.Right > padding.Right)
              padding.Right = safeArea.Right;

          ItemsListView.Margin = padding;
      }

      private void OnCalendarAdded(string message)
      {
          viewModel.LoadCalendarsCommand.Execute(null);
      }
  }
}
