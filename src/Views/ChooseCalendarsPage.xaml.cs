/*
 * Shows the installed calendars as switch cells bound to a view model and lets the user choose
 * which appear on the home screen. Each toggle is passed to FunctionsService, which updates the
 * stored home calendar ids; a refused change shows an alert and switches the cell back off.
 * Leaving the page broadcasts Constants.Msg_AddCalendar.
 */
namespace DalneNia.Views
{
    using DalneNia.Models;
    using DalneNia.Services;
    using DalneNia.ViewModels;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    public partial class ChooseCalendarsPage : ContentPage
    {
        ChooseCalendarsPageViewModel viewModel;
        private bool _isAppeared;
        /// <summary>
        /// When false, the next toggle event after appearing is skipped once; it starts true so
        /// real toggles count.
        /// </summary>
        private bool _isChanged;

        public ChooseCalendarsPage()
        {
            _isChanged = true;
            this.InitializeComponent();

            BindingContext = viewModel = new ChooseCalendarsPageViewModel();
            viewModel.LoadAllCalendars();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _isAppeared = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sent on every leave, whether or not anything was toggled.
            MessagingCenter.Send(string.Empty, Constants.Msg_AddCalendar);
        }

        async void SwitchCell_OnChanged(object sender, ToggledEventArgs e)
        {
            // Binding raises OnChanged as it sets each switch's stored state, also after the page
            // has appeared, since the calendars load asynchronously; events before it appears and
            // events that only match the stored choice are ignored so loading does not rewrite
            // the home calendars.
            if (!_isAppeared)
            {
                return;
            }

            // Swallows the event raised by the programmatic revert below and re-arms the flag.
            if (_isAppeared && !_isChanged)
            {
                _isChanged = true;
                return;
            }

            SwitchCell cell = (SwitchCell)sender;
            Models.Calendar c = (Models.Calendar)cell.BindingContext;
            // A switch already matching stored membership changes nothing, e.g. a load-time
            // On=true for a calendar already listed.
            if (e.Value == FunctionsService.GetHomeCalendarIds().Contains(c.id))
            {
                return;
            }

            bool success = FunctionsService.ChangeHomeCalendarId(c.id, e.Value);
            if (!success)
            {
                await DisplayAlert($"Maximal {Constants.Max_CalendarsToShow} Kalender", $"Auf dem Heute-Bildschirm dürfen maximal {Constants.Max_CalendarsToShow} installierte Kalender erscheinen.", "OK");
                
                // Cleared before the revert so the resulting OnChanged is ignored.
                _isChanged = false;
                cell.On = false;
            }

        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
                Navigation.PopAsync();
        }

        private void SwitchCell_Tapped(object sender, EventArgs e)
        {
            SwitchCell c = (SwitchCell)sender;
            // Flipping On raises OnChanged exactly like a direct toggle.
            c.On = !c.On;
        }
    }
}
