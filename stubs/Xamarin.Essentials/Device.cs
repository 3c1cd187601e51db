// Stand-in for the Xamarin.Essentials device APIs (the served package throws off a device). The stand-in
// device prints what it is asked to do; its main thread is the one that the Forms platform stand-in runs.
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class FeatureNotSupportedException : NotSupportedException { }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine("[clipboard] " + text);
            return Task.CompletedTask;
        }
    }

    public class SmsMessage
    {
        public SmsMessage(string body, string recipient) { Body = body; Recipient = recipient; }
        public string Body { get; }
        public string Recipient { get; }
    }

    public static class Sms
    {
        public static Task ComposeAsync(SmsMessage message)
        {
            Console.WriteLine($"[sms] {message.Recipient} / {message.Body}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email] {message.Subject} / {message.Body}");
            return Task.CompletedTask;
        }
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Console.WriteLine($"[share] {request.Title} / {request.Text}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>True only for the URI schemes of the apps installed on the device stand-in (DALNENIA_DEVICE_APPS, e.g. "olivetree").</summary>
        public static Task<bool> CanOpenAsync(string uri)
        {
            // Unlike Xamarin.Essentials, which asks the operating system, this stub matches the
            // URI's scheme against the trimmed, comma-separated DALNENIA_DEVICE_APPS entries.
            var apps = (Environment.GetEnvironmentVariable("DALNENIA_DEVICE_APPS") ?? "").Split(',').Select(a => a.Trim());
            return Task.FromResult(apps.Contains(new Uri(uri).Scheme));
        }

        public static Task OpenAsync(string uri)
        {
            Console.WriteLine("[launcher] " + uri);
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public enum BrowserTitleMode { Default, Show, Hide }

    [Flags]
    public enum BrowserLaunchFlags { None = 0, PresentAsPageSheet = 4 }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public BrowserLaunchFlags Flags { get; set; }
        public Color? PreferredToolbarColor { get; set; }
        public Color? PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        /// <summary>
        /// The options are ignored and nothing opens; the stub only prints the URI.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Console.WriteLine("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public static class AppInfo
    {
        /// <summary>
        /// Fixed values, where Xamarin.Essentials reads them from the installed package.
        /// </summary>
        public static string PackageName => "de.dalnenia.calendar";
        public static string VersionString => "1.0";
        public static string BuildString => "1";

        public static void ShowSettingsUI() => Console.WriteLine("[settings] " + PackageName);
    }

    public static class DeviceInfo
    {
        public static string Manufacturer => "Stand-in";
        public static string Model => "Phone";
        public static string VersionString => "11";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height) { Width = width; Height = height; }
        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2340);
    }
}
