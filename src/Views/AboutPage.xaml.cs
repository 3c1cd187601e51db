/*
 * Code-behind for a settings page. Each time the page appears, OnAppearing loads stored
 * Xamarin.Essentials preferences into the AboutViewModel bound to the page. The control handlers
 * write changes back to preferences and apply side effects: they reschedule or delete
 * notifications, refresh app-wide resources and set the media player speed. Two flags filter the
 * first Toggled event of each switch.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using DalneNia.Services;
using DalneNia.ViewModels;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        AboutViewModel viewModel;
        /// <summary>
        /// Set to true only in the constructor and cleared after the first notification Toggled
        /// event, so the filter applies once per page instance, not once per appearance.
        /// </summary>
        bool isFirstStart;
        bool isFirstStartRefsToggle;

        public AboutPage()
        {
            isFirstStart = true;
            isFirstStartRefsToggle = true;

            InitializeComponent();

            BindingContext = viewModel = new AboutViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Alte Einstellungen holen
            viewModel.NotificStatus = Preferences.Get(Constants.Sett_NotificStatus, true);
            // The stored value is the TimeSpan.ToString text written by TimePicker_Unfocused. The
            // default "08:00:00" parses to 8 hours, and TimeSpan.Parse throws on text it cannot
            // parse.
            viewModel.NotificTime = TimeSpan.Parse(Preferences.Get(Constants.Sett_NotificTime, "08:00:00"));
            if (viewModel.NotificStatus) viewModel.NotificInfo = "Benachrichtigungen (Ein)";
            else viewModel.NotificInfo = "Benachrichtigungen (Aus)";
            // Both indices default to 1 and index into picker lists; AudioSpeedIndex is later used
            // directly as an index into AudioSpeeds.
            viewModel.TextSizeIndex = Preferences.Get(Constants.Sett_TextSize, 1);
            viewModel.AudioSpeedIndex = Preferences.Get(Constants.Sett_AudioSpeed, 1);
            viewModel.OpenRefsExtern = Preferences.Get(Constants.Sett_OpenRefsExternStatus, true);
        }

        async void Toggle_Clicked(object sender, EventArgs e)
        {
            // The first Toggled event is skipped when it only brings the stored value in from
            // OnAppearing, so reminders are not rescheduled just by opening the page; a first tap
            // that changes the stored value counts. Later toggles always count.
            if (!isFirstStart || viewModel.NotificStatus != Preferences.Get(Constants.Sett_NotificStatus, true))
            {
                // IsBusy stays true while the awaited rescheduling runs.
                viewModel.IsBusy = true;
                Preferences.Set(Constants.Sett_NotificStatus, viewModel.NotificStatus);
                if (viewModel.NotificStatus)
                {
                    viewModel.NotificInfo = "Benachrichtigungen (Ein)";
                    await NotificationService.SetNewNotificationsDefaultAsync();
                }
                else
                {
                    viewModel.NotificInfo = "Benachrichtigungen (Aus)";
                    NotificationService.DeleteAll();
                }
                
                viewModel.IsBusy = false;
            }
            // Cleared whether or not the event was acted on, so only the very first event is ever
            // filtered.
            isFirstStart = false;
        }

        void Toggle_OpenRefsExtern_Clicked(object sender, EventArgs e)
        {
            // The first event is skipped when it only loads the stored value, as in Toggle_Clicked.
            if (!isFirstStartRefsToggle || viewModel.OpenRefsExtern != Preferences.Get(Constants.Sett_OpenRefsExternStatus, true))
            {
                Preferences.Set(Constants.Sett_OpenRefsExternStatus, viewModel.OpenRefsExtern);
            }
            isFirstStartRefsToggle = false;
        }

        async void ShareAppClicked(object sender, EventArgs e)
        {
            // The shared text ends with the store URL returned by the view model.
            await FunctionsService.ShareAppMenu("Lade hier die kostenlose BRAVOBEX Kalender-App: " + viewModel.GetAppStoreURL());
        }

        async void ChooseCalendars_Clicked(object sender, EventArgs e)
        {
            // Each tap pushes a new ChooseCalendarsPage instance onto the navigation stack.
            await Navigation.PushAsync(new ChooseCalendarsPage());
        }

        void Handle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The text size is saved when the picker loses focus, not on each selection, and the
            // new index is stored before app-wide resources are refreshed.
            Preferences.Set(Constants.Sett_TextSize, viewModel.TextSizeIndex);
            App.ChangeGlobalDynamicResources();
        }

        void Handle_UnfocusedAudioSpeechPicker(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            Preferences.Set(Constants.Sett_AudioSpeed, viewModel.AudioSpeedIndex);
            // The speed is applied at once to the shared media player instance.
            MediaManager.CrossMediaManager.Current.Speed = viewModel.AudioSpeeds[viewModel.AudioSpeedIndex].Speed;
        }

        async void TimePicker_Unfocused(object sender, EventArgs e)
        {
            viewModel.IsBusy = true;
            // A time of 7:30 is stored as "07:30:00", the same format OnAppearing parses back.
            Preferences.Set(Constants.Sett_NotificTime, viewModel.NotificTime.ToString());
            await NotificationService.SetNewNotificationsDefaultAsync();
            viewModel.IsBusy = false;
        }
    }
}
