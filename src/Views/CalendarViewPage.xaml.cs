/*
 * Shows a calendar's days in a swipeable carousel, bound to a CalendarViewModel built from the
 * given calendar and start date. The constructor starts the initial day load without awaiting it.
 * It also subscribes to two MessagingCenter messages: one opens the date picker, the other passes
 * days to FunctionsService.StartStopReadingAsync. IsBusy is shared by the loading methods and the
 * carousel position handler, so position changes made while days load do not start further loads.
 * OnDisappearing removes both subscriptions.
 */
using CarouselView.FormsPlugin.Abstractions;
using DalneNia.Services;
using DalneNia.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarViewPage : ContentPage
    {
        public CalendarViewModel viewModel;
        /// <summary>
        /// Remembers the last orientation seen on Android: -1 before any size allocation, 0 for
        /// portrait (height greater than width), 1 for landscape.
        /// </summary>
        public int lastScreenMode = -1;
        public bool _showDatePicker;

        public CalendarViewPage(Models.Calendar calendar, DateTime date, bool showDatePicker = false)
        {
            InitializeComponent();
 
            BindingContext = viewModel = new CalendarViewModel(calendar, date);
            // The task is discarded, so the constructor returns before any days are loaded.
            _ = AddFirstCalendarDays();
            _showDatePicker = showDatePicker;

            // Both messages expect a ContentView sender and a DateTime payload; the unsubscribe
            // calls must use the same generic arguments and keys.
            MessagingCenter.Subscribe<ContentView, DateTime>(this, Constants.Msg_CalendarViewDPickerClicked, (sender, startDate) =>
            {
                ShowDatePicker(startDate);
            });

            MessagingCenter.Subscribe<ContentView, DateTime>(this, Constants.Msg_ReadAllSheetsClicked, async (sender, startDate) =>
            {
                await ReadAllSheets(startDate);
            });

        }

        public void UnsubscribeAll()
        {
            MessagingCenter.Unsubscribe<ContentView, DateTime>(this, Constants.Msg_CalendarViewDPickerClicked);
            MessagingCenter.Unsubscribe<ContentView, DateTime>(this, Constants.Msg_ReadAllSheetsClicked);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
         
            // Only the accept button ("OK, verstanden!") stores the flag. Choosing "Nochmal
            // zeigen" leaves it false, so the tip appears on every later appearance.
            if (!Preferences.Get(Constants.Sett_InfoCopyShowed, false))
            {
                // CALENDAR MODE
                if (await DisplayAlert("Wertvolle Tipps...", "Prima, du hast gerade die Kalenderübersicht geöffnet. Hier kannst du ganz einfach " +
                "durch den Kalender blättern, oder auch zu einem beliebigen Datum " +
                "springen." + Environment.NewLine + Environment.NewLine +
                "Besonders für \"Vielnutzer\": Per Doppelklick auf einen beliebigen Textabsatz, kannst du den Text direkt kopieren oder versenden!", "OK, verstanden!", "Nochmal zeigen"))
                {
                    Preferences.Set(Constants.Sett_InfoCopyShowed, true);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeAll();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

         
            // Example: the first allocation in portrait only records 0. After rotating to
            // landscape, 0 differs from 1, so the layout fix runs and 1 is stored. Repeated
            // allocations in the same orientation do not run it again.
            if (Device.RuntimePlatform == Device.Android)
            {
                if (height > width)
                {
                    if (lastScreenMode != -1)
                    {
                        if (lastScreenMode != 0) FixCarouselLayoutProblem();
                    }

                    lastScreenMode = 0;

                    return;
                }
                else
                {
                    if (lastScreenMode != -1)
                    {
                        if (lastScreenMode != 1) FixCarouselLayoutProblem();
                    }

                    lastScreenMode = 1;
                }
            }

        }

        private async Task AddFirstCalendarDays()
        {
            // While this is true, Handle_PositionSelected ignores position events caused by the
            // initial load.
            IsBusy = true;
            await viewModel.LoadAndAddCalendarDaysStart(viewModel.CalendarDate);

            if (_showDatePicker)
            {
                ShowDatePicker(viewModel.CalendarDate);            
            }

            IsBusy = false;
        }

        private async Task ReadAllSheets(DateTime startDate)
        {
            var calendarDays = await viewModel.GetCalendarDaysFromTodayAsync(startDate);

            // An empty result skips the reading call entirely.
            if (calendarDays.Count > 0)
            {
                await FunctionsService.StartStopReadingAsync(calendarDays);
            }
        }

        private async void Handle_PositionSelected(object sender, PositionSelectedEventArgs e)
        {
            // Ignores selections while any load is running, so one edge swipe adds only one batch
            // of days.
            if (!IsBusy)
            {
                IsBusy = true;

                var count = viewModel.CalendarDays.Count;

                // Reaching the last item appends 10 days. Position is then reassigned to its own
                // value so the carousel picks up the current index after the collection changes.
                if (Carousel.Position == (count - 1))
                {
                    // Emulation of endless scrolling...
                    await viewModel.LoadAndAddCalendarDaysRight(10);
                    Carousel.Position = Carousel.Position;
                }

                // This is checked after the right-hand load, so with a single loaded day both
                // batches are added.
                if (Carousel.Position == 0)
                {
                    // Emulation of endless scrolling...
                    await viewModel.LoadAndAddCalendarDaysLeft(10);
                    Carousel.Position = Carousel.Position;
                }

                IsBusy = false;
            }
        }

        private void FixCarouselLayoutProblem()
        {
            // Switching orientation and back forces the carousel to lay itself out again; it
            // always ends up horizontal.
            Carousel.Orientation = CarouselViewOrientation.Vertical;
            Carousel.Orientation = CarouselViewOrientation.Horizontal;
        }

        private async Task SetNewDateAsync(DateTime date)
        {
            IsBusy = true;
            // Clearing first makes the new date's days replace the old list instead of extending
            // it.
            viewModel.CalendarDays.Clear();
            await viewModel.LoadAndAddCalendarDaysStart(date);
            IsBusy = false;
        }

        private void ShowDatePicker(DateTime date)
        {
            CalendarDatePicker.Date = date;
            // The picker is limited to the year of the given date: any date in year Y allows 1
            // January through 31 December of Y.
            CalendarDatePicker.MinimumDate = new DateTime(date.Year, 1, 1);
            CalendarDatePicker.MaximumDate = new DateTime(date.Year, 12, 31);
            CalendarDatePicker.Focus();
        }

        private async void Event_DateSelected(object sender, EventArgs e)
        {
            // Guards the index into CalendarDays. The day's date string is parsed and its time
            // dropped, so picking the day already shown does not reload the carousel.
            if (viewModel.CalendarDays.Count > Carousel.Position)
            {
                DateTime date = DateTime.Parse(viewModel.CalendarDays[Carousel.Position].date).Date;
                if (date != CalendarDatePicker.Date)
                {
                    await SetNewDateAsync(CalendarDatePicker.Date);
                }
            }
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // Closes this modal page with animation; the returned task is not awaited.
            Navigation.PopModalAsync(true);
        }
    }
}
