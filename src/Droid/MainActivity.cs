using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Runtime;
using FFImageLoading.Forms.Platform;
using MediaManager;
using Android;
using Android.Content.Res;
using Android.Graphics;
using Xamarin.Essentials;
using Android.Content;
using Android.Widget;
using DalneNia.DepServiceInterfaces;
using DalneNia.Droid.BroadcastReceivers;
using Android.Views;
using DalneNia.Services;
using Com.ViewPagerIndicator;

namespace DalneNia.Droid
{
    public partial class Resource
    {
        public partial class Styleable
        {
            Styleable()
            {
            }
        }

        public class Xml
        {
            public const int image_share_filepaths = 2131886080;

            public const int xamarin_essentials_fileprovider_file_paths = 2131886081;

            /// <summary>
            /// Runs before any member is read, so the ids can be remapped at runtime before first
            /// use.
            /// </summary>
            static Xml()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }

            private Xml()
            {
            }
        }
    }

    /// <summary>
    /// NoHistory keeps this splash off the back stack, so Back from MainActivity does not return to
    /// it.
    /// </summary>
    [Activity(Theme = "@style/Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Start the real activity and then finish, so the splash theme shows only while the
            // app launches.
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
