/*
 * Backs the settings and info screen. The constructor builds the version and device strings once,
 * then wires commands that hand off to the mail client, the system browser, the platform store
 * page or the OS settings for the app. Bindable properties for notification, text size, audio
 * speed and link-opening choices raise change notifications through the base SetProperty, but
 * nothing here loads or saves them. The text size and audio speed choices come from shared
 * constant arrays, and the two index properties select positions within those arrays.
 */
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.Views;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DalneNia.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
	    private string notificInfo = string.Empty;
	    private bool notificStatus;
	    private TimeSpan notificTime;
		private int textSizeIndex;
		private int audioSpeedIndex;
		private string appInfoString = string.Empty;
		private string deviceInfoString = string.Empty;
		private bool openRefsExtern;

		public ICommand SendProblem { get; }
        public ICommand RateApp { get; }
        public ICommand OpenZenvalin { get; }
        public ICommand OpenSettings { get; }

        public TextSize[] TextSizes { get; set; }
        public AudioSpeed[] AudioSpeeds { get; set; }
		
        public string NotificInfo { get => notificInfo; set => SetProperty(ref notificInfo, value); }
        public bool NotificStatus { get => notificStatus; set => SetProperty(ref notificStatus, value); }
        public TimeSpan NotificTime { get => notificTime; set => SetProperty(ref notificTime, value); }
		public int TextSizeIndex { get => textSizeIndex; set => SetProperty(ref textSizeIndex, value); }
		public int AudioSpeedIndex { get => audioSpeedIndex; set => SetProperty(ref audioSpeedIndex, value); }

		public string AppInfoString { get => appInfoString; set => SetProperty(ref appInfoString, value); }
        public string DeviceInfoString { get => deviceInfoString; set => SetProperty(ref deviceInfoString, value); }


        public bool OpenRefsExtern { get => openRefsExtern; set => SetProperty(ref openRefsExtern, value); }


		public AboutViewModel()
        {
            Title = "Einstellungen";
            // Version first, then build in parentheses, for example "1.4.0 (42)".
            AppInfoString = AppInfo.VersionString + " (" + AppInfo.BuildString + ")";
            DeviceInfoString = "Dein Gerät: " + DeviceInfo.Manufacturer + " " + DeviceInfo.Model + " OS: " + DeviceInfo.VersionString;
            // The lambda reads AppInfoString and DeviceInfoString when the command runs, not when
            // it is built. The subject carries the version, and the body starts with the device
            // line followed by a prompt for the problem description.
            SendProblem = new Command(() => Device.OpenUri(new Uri("mailto:info@calendar-app.example?subject=BRAVOBEX Kalender-App " + AppInfoString + "&body=" + DeviceInfoString + "\n\nDeine Fehlerbeschreibung (bitte möglichst genau erklären):\n\n")));
            // Opens the page in the platform's preferred in-app browser, with toolbar and control
            // colors taken from app-wide resources. The double cast converts the Forms Color into
            // the System.Drawing.Color that BrowserLaunchOptions expects, and a missing resource
            // key throws when the command runs.
            OpenZenvalin = new Command(async () => await Browser.OpenAsync("https://calendar-app.example/datenschutzerklaerung/", new BrowserLaunchOptions
            {
                LaunchMode = BrowserLaunchMode.SystemPreferred,
                TitleMode = BrowserTitleMode.Hide,
                PreferredToolbarColor = (System.Drawing.Color)(Color)Application.Current.Resources["GlobalColorPrimaryDark"],
                PreferredControlColor = (System.Drawing.Color)(Color)Application.Current.Resources["GlobalColorAccent"],
            }));
            RateApp = new Command(OpenAppStore);
            OpenSettings = new Command(OpenAppSettings);
	        TextSizes = Constants.TextSizes;
	        AudioSpeeds = Constants.AudioSpeeds;
        }


        private void OpenAppStore(object obj)
        {
	        var url = GetAppStoreURL();
            Device.OpenUri(new Uri(url));
        }

        /// <summary>
        /// Chooses the store page by the runtime platform name. iOS gets a fixed store link, and
        /// Android builds the store page from the package name. Any other platform returns an empty
        /// string.
        /// </summary>
        public string GetAppStoreURL()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                return "https://itunes.apple.com/de/app/idAPP_STORE_ID";
            }
            if (Device.RuntimePlatform == "Android")
            {
                return "https://play.google.com/store/apps/details?id=" + AppInfo.PackageName;
            }
            return "";
        }

        private void OpenAppSettings()
        {
            // Opens the operating system's settings page for this app.
            AppInfo.ShowSettingsUI();
        }
    }
}
