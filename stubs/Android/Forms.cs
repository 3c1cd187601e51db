// Stand-in for the Xamarin.Forms Android renderer (no Android runtime here): Forms.Init and LoadApplication
// set Forms up as the renderer would. Platform services run on the device's main loop; shown pages are
// enabled and get Appearing/Disappearing; alerts and action sheets wait on the screen for the user's tap.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static bool initialized;

        public static void Init(Context activity, Bundle bundle)
        {
            MainLoop.Attach();
            // A launch starts as a new process does: no page of an earlier launch still answers messages.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(Forms), Page.AlertSignalName, (page, args) => Platform.Android.Screen.Dialogs.Enqueue(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(Forms), Page.ActionSheetSignalName, (page, args) => Platform.Android.Screen.Dialogs.Enqueue(args));
            if (initialized)
                return;
            initialized = true;
            HttpRequests.Watch();
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Device.Info = new Platform.Android.StandInDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
        }
    }

    /// <summary>The device's main thread: work posted to it runs when the host pumps the loop.</summary>
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly LoopContext context = new LoopContext();

        public static Thread Thread { get; private set; }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Makes the calling thread the main thread, with the loop as its synchronization context.</summary>
        public static void Attach()
        {
            Thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(context);
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>
        /// Runs posted work until the app is quiet: nothing posted for quietMilliseconds, no HTTP request
        /// open and no background work waiting. With done, runs until done() holds.
        /// </summary>
        public static void RunUntilIdle(int quietMilliseconds = 500, Func<bool> done = null, int timeoutMilliseconds = 30000)
        {
            Attach();
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end && !(done?.Invoke() ?? false))
            {
                if (queue.TryTake(out var action, done == null ? quietMilliseconds : 50))
                    action();
                else if (done == null && HttpRequests.Open == 0 && ThreadPool.PendingWorkItemCount == 0)
                    return;
            }
        }
    }

    /// <summary>Counts the app's open HTTP requests, from HttpClient's diagnostic events.</summary>
    class HttpRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int open;

        public static int Open => open;

        public static void Watch() => DiagnosticListener.AllListeners.Subscribe(new HttpRequests());

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref open);
            if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref open);
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        protected void LoadApplication(Application application)
        {
            Screen.Application = application;
            application.SendStart();
        }
    }

    /// <summary>What the device shows: the loaded app, its open dialogs and the pages on screen.</summary>
    public static class Screen
    {
        static List<Page> shown = new List<Page>();

        public static Application Application { get; set; }

        /// <summary>Open alerts (AlertArguments) and action sheets (ActionSheetArguments), the first one on top.</summary>
        public static ConcurrentQueue<object> Dialogs { get; } = new ConcurrentQueue<object>();

        /// <summary>The pages on screen, outermost first: the top modal page or the main page, down through tabs and navigation.</summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var page = Application?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application?.MainPage;
            while (page != null)
            {
                pages.Add(page);
                page = page is IPageContainer<Page> container ? container.CurrentPage
                    : page is FlyoutPage flyout ? (flyout.IsPresented ? flyout.Flyout : flyout.Detail)
                    : null;
            }
            return pages;
        }

        /// <summary>Enables the pages that came on screen and sends them Appearing; the ones that left get Disappearing.</summary>
        public static void SyncShownPages()
        {
            var now = ShownPages();
            foreach (var page in shown.Where(p => !now.Contains(p)).Reverse())
                page.SendDisappearing();
            foreach (var page in now.Where(p => !shown.Contains(p)))
            {
                page.IsPlatformEnabled = true;
                if (page is FlyoutPage flyout)
                    flyout.Flyout.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            shown = now;
        }
    }

    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient client = new HttpClient();

        public bool IsInvokeRequired => Thread.CurrentThread != MainLoop.Thread;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

        public Ticker CreateTicker() => new LoopTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                default: return 16;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => client.GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() => throw new NotSupportedException();

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
    }

    /// <summary>The app's storage (the image cache of Forms), under LocalApplicationData.</summary>
    class AppStorage : IIsolatedStorageFile
    {
        static string PathOf(string path) => System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(PathOf(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
    }

    /// <summary>Animation frames every 16 ms, on the main loop.</summary>
    class LoopTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer() =>
            timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class StandInDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 2340);
        public override Size ScaledScreenSize => new Size(360, 780);
        public override double ScalingFactor => 3;
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
