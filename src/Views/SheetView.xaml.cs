/*
 * Shows one calendar day bound as a CalendarDay: a header image, the calendar title, the day,
 * month and year, the text views that UISheetGenerator builds, and a note button. The constructor
 * sets the first image height and padding. OnBindingContextChanged fills the content each time a
 * day is bound, and OnSizeAllocated resizes for portrait or landscape. The buttons read this day,
 * share it, or send the day's date over MessagingCenter for the read-all and date-picker actions.
 */
using System;
using System.Collections.Generic;
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.TextHelper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SheetView : ContentView
    {
        /// <summary>
        /// One double-tap recognizer is shared by every generated text view. Its handler casts the
        /// sender to ContentView and its BindingContext to string, so any view that gets it must be
        /// a ContentView bound to its text.
        /// </summary>
        TapGestureRecognizer textTap;
        
        /// <summary>
        /// Portrait padding is 30 at the top and bottom and none at the sides. Landscape adds 25 to
        /// each side of this base.
        /// </summary>
        Thickness defaultPadding;

        public SheetView()
        {
            InitializeComponent();

            textTap = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            textTap.Tapped += async (sender, e) =>
            {
                var view = (ContentView)sender;
                var text = (string)view.BindingContext;
                await FunctionsService.ShareMenu(null, text);
            };

            defaultPadding = new Thickness(0, 30, 0, 30);

            //for initial run of screen
            var maxImageHeight = DeviceDisplay.MainDisplayInfo.Height * .1;
            Image.HeightRequest = maxImageHeight;
            StackL.Padding = defaultPadding;

        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Binding context is null when the view is detached. The text views of an earlier day
            // are removed before a recycled view gets the new day's.
            if (BindingContext != null)
            {
                var calendarItem = (CalendarDay)BindingContext;
                Image.Source = SheetHomePage.GetRandomCalendarImageUrl(calendarItem.calendar);
                CalendarName.Text = calendarItem.calendar.product.title;
                // DateTime.Parse uses the current culture and throws if the date string can't be
                // parsed. The month name below also follows that culture.
                var date = DateTime.Parse(calendarItem.date);
                DayNameFirst.Text = date.Day.ToString();
                DayNameSecond.Text = date.ToString("MMMM");
                Year.Text = date.ToString("yyyy");

                var views = UISheetGenerator.GetViewList(calendarItem, null);
                StackL.Children.Clear();
                foreach (var item in views)
                {
                    // The same recognizer instance is added to every item, so they all share one
                    // handler.
                    item.GestureRecognizers.Add(textTap);
                    StackL.Children.Add(item);
                }

                // The returned task is discarded, so binding does not wait for the note button to
                // be built.
                _ = FunctionsService.GenerateCalendarDayNoteButton(calendarItem, Navigation, noteButton, Color.White);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Skips sizes of zero or less that can be reported before layout.
            if (height > 0 && width > 0)
            {
                ChangeImageHeight();
            }
        }

        void ChangeImageHeight()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var maxImageHeight = displayInfo.Height * .1;
            // A square display falls into the landscape branch. Both branches set the same image
            // height, and only the padding differs.
            if (displayInfo.Height > displayInfo.Width)
            {
                Image.HeightRequest = maxImageHeight;
                Image.DownsampleHeight = maxImageHeight;
                StackL.Padding = defaultPadding;
            }
            else
            {
                Image.HeightRequest = maxImageHeight;
                Image.DownsampleHeight = maxImageHeight;
                // From the default this gives a thickness of 25, 30, 25, 30.
                StackL.Padding = new Thickness(defaultPadding.Left + 25, defaultPadding.Top, defaultPadding.Right + 25, defaultPadding.Bottom);

            }
        }

        async void Play_Clicked(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // The spin is not awaited, so reading starts while the button turns, for example from
            // 90 to 450 degrees.
            button.RotateTo(button.Rotation + 360, 1000, Easing.CubicInOut);
            var calendarItem = (CalendarDay)BindingContext;
            // A one-item list is used because StartStopReadingAsync takes a list of days.
            var list = new List<CalendarDay>();
            list.Add(calendarItem);
            await FunctionsService.StartStopReadingAsync(list);
        }

        async void Button_ReadAll_Clicked(object sender, EventArgs e)
        {
            PlayAllButton.RotateTo(PlayAllButton.Rotation + 360, 1000, Easing.CubicInOut);
            var calendarItem = (CalendarDay)BindingContext;
            var selectedDate = DateTime.Parse(calendarItem.date);
            // The view only sends the parsed date, with itself as the sender. It does no reading
            // itself.
            MessagingCenter.Send<ContentView, DateTime>(this, Constants.Msg_ReadAllSheetsClicked, selectedDate);
        }

        async void Share_Clicked(object sender, EventArgs e)
        {
            var calendarItem = (CalendarDay)BindingContext;
            // Passes the day and no text, the reverse of the double-tap handler, which passes text
            // and no day.
            await FunctionsService.ShareMenu(calendarItem, null);

        }

        void DatePicker_Clicked(object sender, System.EventArgs e)
        {
            var viewItem = (CalendarDay)BindingContext;
            var selectedDate = DateTime.Parse(viewItem.date);
            MessagingCenter.Send<ContentView, DateTime>(this, Constants.Msg_CalendarViewDPickerClicked, selectedDate);
        }
    }
}
