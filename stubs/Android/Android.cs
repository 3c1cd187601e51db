// Stand-in for the Android OS and device (no Android runtime here): the members of the Android API that
// src/Droid calls. Alarms are kept until the host fires them, posted notifications are kept and printed,
// activities are created and started as the launcher and StartActivity ask.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Java.Util
{
    public enum CalendarField { Year, Month, Date, HourOfDay, Minute, Second }

    /// <summary>Local time; the month is zero-based, as in Java.</summary>
    public class Calendar : Java.Lang.Object
    {
        readonly int[] fields;
        readonly int millisecond;

        Calendar(DateTime now)
        {
            fields = new[] { now.Year, now.Month - 1, now.Day, now.Hour, now.Minute, now.Second };
            millisecond = now.Millisecond;
        }

        public static Calendar Instance => new Calendar(DateTime.Now);

        public void Set(CalendarField field, int value) => fields[(int)field] = value;

        public long TimeInMillis =>
            new DateTimeOffset(new DateTime(fields[0], 1, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(fields[1]).AddDays(fields[2] - 1)
                .AddHours(fields[3]).AddMinutes(fields[4]).AddSeconds(fields[5]).AddMilliseconds(millisecond)).ToUnixTimeMilliseconds();
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The device's API level: 30 unless DALNENIA_SDK_INT says otherwise.</summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(Environment.GetEnvironmentVariable("DALNENIA_SDK_INT") ?? "30");
        }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public int Argb;

        /// <summary>
        /// Android's parseColor also reads #AARRGGBB and colour names. This stub reads hex digits
        /// only and always ORs in an alpha of FF, so an alpha given in the string is lost.
        /// </summary>
        public static Color ParseColor(string colorString) => new Color { Argb = unchecked((int)(0xFF000000 | Convert.ToUInt32(colorString.TrimStart('#'), 16))) };
    }

    public class Bitmap : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Nothing is decoded here: the bitmap only records the resource id, where Android reads
        /// the image's pixels.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap { ResourceId = id };
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short, Long }

    public class Toast : Java.Lang.Object
    {
        string text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public void Show() => Console.WriteLine("[toast] " + text);
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object { }
}

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    public class Context : Java.Lang.Object
    {
        static readonly AlarmManager alarmManager = new AlarmManager();
        static readonly NotificationManager notificationManager = new NotificationManager();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public Java.Lang.Object GetSystemService(string name) =>
            name == "alarm" ? alarmManager : name == "notification" ? (Java.Lang.Object)notificationManager : null;

        /// <summary>Creates the activity and runs its OnCreate, as Android does.</summary>
        public void StartActivity(Type type) => ((Activity)Activator.CreateInstance(type)).Create(null);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent(string action) { Action = action; }

        public Intent(Context packageContext, Type type) { Target = type; }

        public string Action { get; private set; }

        /// <summary>The class that the intent starts or is delivered to.</summary>
        public Type Target { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public int GetIntExtra(string name, int defaultValue) => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

        internal void Create(Android.OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        /// <summary>
        /// Only the flag is set. Android would then destroy the activity; here the object lives on.
        /// </summary>
        public void Finish() => IsFinishing = true;
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    public class PendingIntent : Java.Lang.Object
    {
        public int RequestCode { get; private set; }
        public Intent Intent { get; private set; }
        public bool IsBroadcast { get; private set; }

        /// <summary>
        /// The flags are ignored in this stub. With UpdateCurrent, Android keeps a matching pending
        /// intent and replaces its extras; here every call gives a new object.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { RequestCode = requestCode, Intent = intent };

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent { RequestCode = requestCode, Intent = intent, IsBroadcast = true };

        /// <summary>Android keeps one PendingIntent for a request code and target: a later one replaces it.</summary>
        public bool SameAs(PendingIntent other) => other.RequestCode == RequestCode && other.Intent.Target == Intent.Target && other.IsBroadcast == IsBroadcast;

        /// <summary>Delivers a broadcast to a new instance of its receiver, or starts the activity.</summary>
        public void Send()
        {
            if (IsBroadcast)
                ((Android.Content.BroadcastReceiver)Activator.CreateInstance(Intent.Target)).OnReceive(Application.Context, Intent);
            else
                Application.Context.StartActivity(Intent.Target);
        }
    }

    public enum AlarmType { RtcWakeup = 0 }

    public class Alarm
    {
        public long TriggerAtMillis { get; set; }
        public long IntervalMillis { get; set; }
        public PendingIntent Operation { get; set; }
        public DateTime LocalTime => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).LocalDateTime;
    }

    public class AlarmManager : Java.Lang.Object
    {
        public const long IntervalDay = 86400000L;

        readonly List<Alarm> alarms = new List<Alarm>();

        public IReadOnlyList<Alarm> Alarms
        {
            get { lock (alarms) return alarms.OrderBy(a => a.TriggerAtMillis).ToList(); }
        }

        void Add(Alarm alarm)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.SameAs(alarm.Operation));
                alarms.Add(alarm);
            }
        }

        /// <summary>
        /// Since API 19 Android may deliver an alarm set this way somewhat late to batch it with
        /// others; the stub keeps the exact trigger time.
        /// </summary>
        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) =>
            Add(new Alarm { TriggerAtMillis = triggerAtMillis, Operation = operation });

        /// <summary>
        /// Android delivers the alarm somewhere inside the window; the stub keeps only the window's
        /// start and ignores its length.
        /// </summary>
        public void SetWindow(AlarmType type, long windowStartMillis, long windowLengthMillis, PendingIntent operation) =>
            Add(new Alarm { TriggerAtMillis = windowStartMillis, Operation = operation });

        public void Cancel(PendingIntent operation)
        {
            lock (alarms) alarms.RemoveAll(a => a.Operation.SameAs(operation));
        }

        /// <summary>
        /// Android may shift inexact repeating alarms; the stub keeps the exact first time and
        /// interval.
        /// </summary>
        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) =>
            Add(new Alarm { TriggerAtMillis = triggerAtMillis, IntervalMillis = intervalMillis, Operation = operation });

        /// <summary>Delivers every pending alarm, as their time coming would: one-shot alarms end, repeating ones move on by their interval.</summary>
        public void Fire()
        {
            foreach (var alarm in Alarms)
            {
                lock (alarms)
                {
                    if (alarm.IntervalMillis > 0)
                        alarm.TriggerAtMillis += alarm.IntervalMillis;
                    else
                        alarms.Remove(alarm);
                }
                alarm.Operation.Send();
            }
        }
    }

    public enum NotificationImportance { Default = 3, High = 4 }

    public enum NotificationVisibility { Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public string Description { get; set; }
        public NotificationImportance Importance { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public Color LightColor { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly SortedDictionary<int, Notification> posted = new SortedDictionary<int, Notification>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService("notification");

        public IReadOnlyDictionary<int, Notification> Posted
        {
            get { lock (posted) return new SortedDictionary<int, Notification>(posted); }
        }

        public void CreateNotificationChannel(NotificationChannel channel) => channels[channel.Id] = channel;

        public void Notify(int id, Notification notification)
        {
            lock (posted) posted[id] = notification;
            Console.WriteLine($"[notification] {id} | {notification}");
        }

        public void CancelAll()
        {
            lock (posted) posted.Clear();
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Summary { get; set; }
        public PendingIntent ContentIntent { get; set; }

        public override string ToString() => $"{Title} | {Text} | {Summary}";

        public abstract class Style
        {
            public string Summary { get; protected set; }
        }

        public class BigTextStyle : Style
        {
            public string BigTextValue { get; private set; }

            public BigTextStyle BigText(string text)
            {
                BigTextValue = text;
                return this;
            }

            public BigTextStyle SetSummaryText(string text)
            {
                Summary = text;
                return this;
            }
        }

        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context, string channelId) : base(channelId) { }

            public Builder SetStyle(Style style)
            {
                // Only the style's summary is kept. The big text is dropped, where Android shows
                // it when the notification is expanded.
                Notification.Summary = style.Summary;
                return this;
            }
        }
    }

    /// <summary>The setters that Notification.Builder and NotificationCompat.Builder share.</summary>
    public abstract class NotificationBuilder<TBuilder> where TBuilder : NotificationBuilder<TBuilder>
    {
        protected readonly Notification Notification;

        protected NotificationBuilder(string channelId) { Notification = new Notification { ChannelId = channelId }; }

        public TBuilder SetContentTitle(string title) { Notification.Title = title; return (TBuilder)this; }
        public TBuilder SetContentText(string text) { Notification.Text = text; return (TBuilder)this; }
        /// <summary>
        /// Icon, large icon, colour and auto-cancel are ignored in this stub, where Android's
        /// builders store them on the notification.
        /// </summary>
        public TBuilder SetSmallIcon(int icon) => (TBuilder)this;
        public TBuilder SetLargeIcon(Bitmap icon) => (TBuilder)this;
        public TBuilder SetColor(Color color) => (TBuilder)this;
        public TBuilder SetAutoCancel(bool autoCancel) => (TBuilder)this;
        public TBuilder SetContentIntent(PendingIntent intent) { Notification.ContentIntent = intent; return (TBuilder)this; }
        public Notification Build() => Notification;
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : NotificationBuilder<Builder>
        {
            public Builder(Context context, string channelId) : base(channelId) { }
        }
    }
}
