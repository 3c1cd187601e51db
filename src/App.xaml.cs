/*
 * Application entry point: the constructor loads the XAML resources, registers OnlineDataStore
 * with the dependency service, shows MainPage and then sets font sizes from the saved text-size
 * preference. Start and resume both reset the default notifications, and resume also broadcasts a
 * message. A single LocalDatabase is created on first access and shared through a static property.
 */
using System;
using System.IO;

using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

using DalneNia.Services;
using DalneNia.Views;

using static DalneNia.Services.Constants;

namespace DalneNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application

    {

        static LocalDatabase database;


        public App()
        {
            InitializeComponent();

            DependencyService.Register<OnlineDataStore>();
            MainPage = new MainPage();

            // Must follow InitializeComponent, because it reads the _Small, _Normal and _Big font
            // entries from the application resources, which exist only after the XAML has loaded.
            ChangeGlobalDynamicResources();

        }


        protected override void OnStart()
        {

            // Notifications
            NotificationService.SetNewNotificationsDefaultAsync();

        }


        protected override void OnSleep()
        {
        }


        protected override void OnResume()
        {

            // Liturgy days view
            MessagingCenter.Send(string.Empty, Msg_OnResume);

            // Notifications
            NotificationService.SetNewNotificationsDefaultAsync();
        }

        #region Global-Ressources

        /// <summary>
        /// Copies one of three preset sizes into the GlobalFontSizeInfo, Text and Title keys. It is
        /// public and static, so it can run again after the preference changes.
        /// </summary>
        public static void ChangeGlobalDynamicResources()
        {
            double moreOffset = 0;   // android:
            // The -1.5 offset applies to the small and normal sizes only, so a normal text size of
            // 15 becomes 13.5. The big case uses the stored values unchanged.
            moreOffset = -1.5;


            // With no saved preference, the default 1 selects the normal sizes. Any value outside
            // 0 to 2 leaves the current resources as they are.
            switch (Preferences.Get(Sett_TextSize, 1))
            {
                // 0 = small
                // 1 = normal
                // 2 = big
                case 0:
                    Current.Resources["GlobalFontSizeInfo"] = (double)Current.Resources["GlobalFontSizeInfo_Small"] + moreOffset;
                    Current.Resources["GlobalFontSizeText"] = (double)Current.Resources["GlobalFontSizeText_Small"] + moreOffset;
                    Current.Resources["GlobalFontSizeTitle"] = (double)Current.Resources["GlobalFontSizeTitle_Small"] + moreOffset;
                    break;
                case 1:
                    Current.Resources["GlobalFontSizeInfo"] = (double)Current.Resources["GlobalFontSizeInfo_Normal"] + moreOffset;
                    Current.Resources["GlobalFontSizeText"] = (double)Current.Resources["GlobalFontSizeText_Normal"] + moreOffset;
                    Current.Resources["GlobalFontSizeTitle"] = (double)Current.Resources["GlobalFontSizeTitle_Normal"] + moreOffset;
                    break;
                case 2:
                    Current.Resources["GlobalFontSizeInfo"] = (double)Current.Resources["GlobalFontSizeInfo_Big"];
                    Current.Resources["GlobalFontSizeText"] = (double)Current.Resources["GlobalFontSizeText_Big"];
                    Current.Resources["GlobalFontSizeTitle"] = (double)Current.Resources["GlobalFontSizeTitle_Big"];
                    break;
                default:
                    break;
            }
        }
        #endregion


        public static LocalDatabase Database
        {
            get
            {
                // Built on the first read and reused afterwards, with the file LocalDatabase.db3
                // in the app's local data folder.
                if (database == null)
                {
                    database = new LocalDatabase(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalDatabase.db3"));
                }
                return database;
            }
        }

    }
}
