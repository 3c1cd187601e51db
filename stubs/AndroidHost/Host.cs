// Stand-in for the Android launcher and screen: starts the app as Android does, prints what is on the
// screen and carries out the user's commands on it. After each command it runs the app's queued
// main-thread work until the app is quiet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using DalneNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Host
    {
        public const string Help = "tap TEXT | swipe left|right|down [TEXT] | set NAME VALUE | back | pause | resume | alarms | fire | boot | notifications | quit";

        static readonly Assembly app = typeof(DalneNia.Droid.MainActivity).Assembly;
        static readonly BindablePropertyKey isFocusedKey = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static readonly HashSet<VisualElement> watchedPickers = new HashSet<VisualElement>();
        static VisualElement openPicker;

        public static AlarmManager Alarms => (AlarmManager)Android.App.Application.Context.GetSystemService("alarm");

        public static NotificationManager Notifications => (NotificationManager)Android.App.Application.Context.GetSystemService("notification");

        /// <summary>Points the app at the calendar service's stand-in: DALNENIA_API_URL and DALNENIA_FILES_URL.</summary>
        public static void ApplySettings(string apiUrl, string filesUrl)
        {
            if (!string.IsNullOrEmpty(apiUrl))
                Constants.ApiUrl = apiUrl.TrimEnd('/') + "/api";
            if (!string.IsNullOrEmpty(filesUrl))
            {
                Constants.ApiDownloadFileUrl = filesUrl.TrimEnd('/') + "/calendarDayImages";
                Constants.AudioFilesUrl = filesUrl.TrimEnd('/') + "/calendarDayAudio";
                Constants.Default_ImageUrl = Constants.ApiDownloadFileUrl + "/header-031.jpg";
            }
        }

        /// <summary>Starts the activity whose [Activity] says MainLauncher = true, as Android does, and returns the screen.</summary>
        public static string Launch()
        {
            // The stand-in device is set to German, as the app's users' are.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            MainLoop.Attach();
            Screen.Dialogs.Clear();
            var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            // The stub's StartActivity runs only the activity's OnCreate, at once. Android goes on
            // to OnStart and OnResume.
            Android.App.Application.Context.StartActivity(launcher);
            var screen = Settle();
            // A modal page gets its renderer when it is pushed, so its pickers can open at once.
            Screen.Application.ModalPushed += (sender, e) => WatchPickers(e.Modal);
            return screen;
        }

        public static string Execute(string command)
        {
            MainLoop.Attach();
            var words = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Length > 1 ? words[1] : "";
            string error = null;
            switch (words[0])
            {
                case "tap": error = Tap(rest); break;
                case "swipe": error = Swipe(rest); break;
                case "set": error = Set(rest); break;
                case "back": Back(); break;
                case "pause": Screen.Application.SendSleep(); break;
                case "resume": Screen.Application.SendResume(); break;
                // Every kept alarm goes off now, whatever its trigger time. On a device, each
                // fires only when its time comes.
                case "fire": Alarms.Fire(); break;
                // Android sends boot-completed once after start-up, and time-set only when the
                // clock changes. Here both go out together.
                case "boot": Boot(); break;
                case "alarms":
                    return string.Join(Environment.NewLine, Alarms.Alarms.Select(a => $"alarm {a.LocalTime:yyyy-MM-dd HH:mm} {a.Operation.Intent.Target.Name} #{a.Operation.RequestCode} {a.Operation.Intent.GetStringExtra("title")}"));
                case "notifications":
                    return string.Join(Environment.NewLine, Notifications.Posted.Select(n => $"notification {n.Key} | {n.Value}"));
                default: error = "unknown command: " + Help; break;
            }
            var screen = Settle();
            return error == null ? screen : error + Environment.NewLine + screen;
        }

        /// <summary>Runs the app's main-thread work until it is quiet and no page changes any more, then renders.</summary>
        public static string Settle(Func<bool> done = null)
        {
            MainLoop.RunUntilIdle(done: done);
            for (var i = 0; i < 10; i++)
            {
                var before = Screen.ShownPages();
                Screen.SyncShownPages();
                WatchPickers(Screen.ShownPages().Last());
                MainLoop.RunUntilIdle();
                if (before.SequenceEqual(Screen.ShownPages()))
                    break;
            }
            return Render();
        }

        /// <summary>Waits until the screen shows the text, as a user would, and returns the screen.</summary>
        public static string WaitFor(string text) => Settle(() => Render().Contains(text));

        static void Boot()
        {
            // Receivers are found by their intent filter alone. Their BroadcastReceiver Enabled
            // flag is not checked, where Android never delivers to a receiver declared disabled.
            foreach (var action in new[] { Intent.ActionBootCompleted, "android.intent.action.TIME_SET" })
                foreach (var receiver in app.GetTypes().Where(t => t.GetCustomAttribute<IntentFilterAttribute>()?.Actions.Contains(action) == true))
                    ((BroadcastReceiver)Activator.CreateInstance(receiver)).OnReceive(Android.App.Application.Context, new Intent(action));
        }

        static void Back()
        {
            if (Screen.Dialogs.TryDequeue(out var dialog))
            {
                if (dialog is Xamarin.Forms.Internals.AlertArguments alert) alert.SetResult(false);
                else ((Xamarin.Forms.Internals.ActionSheetArguments)dialog).SetResult(((Xamarin.Forms.Internals.ActionSheetArguments)dialog).Cancel);
                return;
            }
            var main = Screen.Application.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
            }
            else
            {
                // The result is ignored. When the page doesn't handle back, Android leaves the
                // app; here the screen stays as it is.
                main.SendBackButtonPressed();
            }
        }

        // ---- what is on the screen ----

        class Target
        {
            public string Text;
            public Action Act;
        }

        static Page Leaf => Screen.ShownPages().Last();

        /// <summary>Private-use icon glyphs are written as {f064}, so they can be read and tapped.</summary>
        static string Readable(string text) =>
            string.Concat((text ?? "").Select(c => c >= '\uE000' && c <= '\uF8FF' ? "{" + ((int)c).ToString("x4") + "}" : c.ToString())).Trim();

        public static string Render()
        {
            var lines = new List<string>();
            var pages = Screen.ShownPages();
            if (pages.Count == 0)
                return "(no app on screen)";
            lines.Add("== " + Readable(pages.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t)) ?? "") + " ==");
            var tabbed = pages.OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null)
                lines.Add("tabs: " + string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "[" + c.Title + "]" : c.Title)));
            var toolbar = Toolbar().Select(t => t.Text).ToList();
            if (toolbar.Any())
                lines.Add("toolbar: " + string.Join(" | ", toolbar));
            Walk(Leaf, 0, lines, new List<Target>(), false);
            if (openPicker != null)
                lines.Add($"[picker open] {Describe(openPicker)}  (answer with: set {Name(openPicker)} VALUE)");
            if (Screen.Dialogs.TryPeek(out var dialog))
            {
                if (dialog is Xamarin.Forms.Internals.AlertArguments alert)
                    lines.Add($"[alert] {alert.Title}: {alert.Message} " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => "[" + b + "]")));
                else if (dialog is Xamarin.Forms.Internals.ActionSheetArguments sheet)
                    lines.Add($"[action sheet] {sheet.Title} " + string.Join(" ", sheet.Buttons.Concat(new[] { sheet.Cancel }).Where(b => b != null).Select(b => "[" + b + "]")));
            }
            return string.Join(Environment.NewLine, lines);
        }

        static List<Target> Toolbar()
        {
            var targets = new List<Target>();
            var pages = Screen.ShownPages();
            foreach (var flyout in pages.OfType<FlyoutPage>())
                targets.Add(new Target { Text = flyout.Flyout.Title, Act = () => flyout.IsPresented = !flyout.IsPresented });
            foreach (var item in pages.Last().ToolbarItems)
                targets.Add(new Target { Text = Readable(item.Text), Act = () => ((IMenuItemController)item).Activate() });
            return targets;
        }

        static string Name(Element element)
        {
            for (Element e = element; e != null; e = e.Parent)
            {
                var scope = Xamarin.Forms.Internals.NameScope.GetNameScope(e) as Xamarin.Forms.Internals.NameScope;
                var field = scope?.GetType().GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(scope) as Dictionary<string, object>;
                var name = field?.FirstOrDefault(p => p.Value == element).Key;
                if (name != null)
                    return name;
            }
            return element.GetType().Name;
        }

        static string Describe(VisualElement element)
        {
            switch (element)
            {
                case Entry entry: return $"entry {Name(entry)} [{entry.Text}] ({entry.Placeholder})";
                case Editor editor: return $"editor {Name(editor)} [{editor.Text}] ({editor.Placeholder})";
                case Switch sw: return $"switch {Name(sw)} {(sw.IsToggled ? "on" : "off")}";
                case Picker picker: return $"picker {Name(picker)} [{(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "")}]";
                case DatePicker date: return $"date {Name(date)} [{date.Date.ToString(date.Format, CultureInfo.CurrentCulture)}]";
                case TimePicker time: return $"time {Name(time)} [{time.Time:hh\\:mm}]";
                default: return null;
            }
        }

        static string LabelText(Label label) =>
            Readable(label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text);

        /// <summary>The nearest view, from the element up, that has a tap gesture.</summary>
        static View Tappable(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return view;
            return null;
        }

        /// <summary>Writes the visible elements as lines and collects what can be tapped, in screen order.</summary>
        static void Walk(Element element, int depth, List<string> lines, List<Target> targets, bool hidden)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                hidden = true;
            var indent = new string(' ', depth * 2);
            void Line(string text)
            {
                if (!hidden && !string.IsNullOrWhiteSpace(text))
                    lines.Add(indent + text);
            }
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    Line(text);
                    if (!hidden)
                    {
                        if (label.FormattedText != null)
                            foreach (var span in label.FormattedText.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                                targets.Add(new Target { Text = Readable(span.Text), Act = () => span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(label)) });
                        var tappable = Tappable(label);
                        if (tappable != null)
                            targets.Add(new Target { Text = text, Act = () => tappable.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(t => t.SendTapped(tappable)) });
                    }
                    return;
                case Button button:
                    Line("[" + Readable(button.Text) + "]" + (button.IsEnabled ? "" : " (disabled)"));
                    if (!hidden && button.IsEnabled)
                        targets.Add(new Target { Text = Readable(button.Text), Act = button.SendClicked });
                    return;
                case ListView list:
                    WalkList(list, depth, lines, targets, hidden);
                    return;
                case VisualElement field when Describe(field) != null:
                    Line(Describe(field));
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child, depth + (element is Layout ? 0 : 1), lines, targets, hidden);
        }

        static void WalkList(ListView list, int depth, List<string> lines, List<Target> targets, bool hidden)
        {
            if (list.Header is Element header)
                Walk(header, depth, lines, targets, hidden);
            var groups = list.IsGroupingEnabled
                ? Enumerable.Range(0, list.TemplatedItems.Count).Select(g => ((ITemplatedItemsList<Cell>)list.TemplatedItems).GetGroup(g)).ToList()
                : new List<ITemplatedItemsList<Cell>> { list.TemplatedItems };
            for (var g = 0; g < groups.Count; g++)
            {
                if (list.IsGroupingEnabled && !hidden)
                    lines.Add(new string(' ', depth * 2) + "# " + groups[g].Name);
                for (var i = 0; i < groups[g].Count; i++)
                {
                    var cell = groups[g][i];
                    int group = g, index = i;
                    Action tap = () => { if (list.IsGroupingEnabled) list.NotifyRowTapped(group, index, cell); else list.NotifyRowTapped(index, cell); };
                    var itemLines = new List<string>();
                    switch (cell)
                    {
                        case SwitchCell sw: itemLines.Add($"- {sw.Text} ({(sw.On ? "on" : "off")})"); break;
                        case TextCell tc: itemLines.Add("- " + tc.Text); break;
                        case ViewCell vc: Walk(vc.View, depth + 1, itemLines, targets, hidden); break;
                    }
                    if (hidden)
                        continue;
                    if (cell is ViewCell && itemLines.Any())
                        itemLines[0] = new string(' ', depth * 2) + "- " + itemLines[0].TrimStart();
                    lines.AddRange(itemLines);
                    targets.Add(new Target { Text = string.Join(" ", itemLines.Select(l => l.Trim())), Act = tap });
                }
            }
        }

        static List<Target> Targets()
        {
            var targets = new List<Target>();
            if (Screen.Dialogs.TryPeek(out var dialog))
            {
                if (dialog is Xamarin.Forms.Internals.AlertArguments alert)
                {
                    if (alert.Accept != null)
                        targets.Add(new Target { Text = alert.Accept, Act = () => { Screen.Dialogs.TryDequeue(out _); alert.SetResult(true); } });
                    if (alert.Cancel != null)
                        targets.Add(new Target { Text = alert.Cancel, Act = () => { Screen.Dialogs.TryDequeue(out _); alert.SetResult(false); } });
                }
                else if (dialog is Xamarin.Forms.Internals.ActionSheetArguments sheet)
                {
                    foreach (var button in sheet.Buttons.Concat(new[] { sheet.Cancel }).Where(b => b != null))
                        targets.Add(new Target { Text = button, Act = () => { Screen.Dialogs.TryDequeue(out _); sheet.SetResult(button); } });
                }
                return targets;
            }
            targets.AddRange(Toolbar());
            var tabbed = Screen.ShownPages().OfType<TabbedPage>().FirstOrDefault();
            if (tabbed != null)
                targets.AddRange(tabbed.Children.Select(c => new Target { Text = c.Title, Act = () => tabbed.CurrentPage = c }));
            Walk(Leaf, 0, new List<string>(), targets, false);
            return targets;
        }

        static string Tap(string text)
        {
            // A device taps at a point on the screen. Here the first target whose text contains
            // the words, ignoring case, is acted on: only dialog buttons while a dialog is up,
            // otherwise the toolbar, then tabs, then the page's content in order.
            var target = Targets().FirstOrDefault(t => t.Text != null && t.Text.Contains(text, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return "nothing to tap: " + text;
            target.Act();
            return null;
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        static string Swipe(string rest)
        {
            var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var direction = words.Length > 0 ? words[0] : "";
            var all = Descendants(Leaf).ToList();
            if (direction == "down")
            {
                var list = all.OfType<ListView>().FirstOrDefault(l => l.IsVisible && l.IsPullToRefreshEnabled);
                list?.SendRefreshing();
                return list == null ? "nothing to pull down" : null;
            }
            var swipe = direction == "left" ? SwipeDirection.Left : direction == "right" ? SwipeDirection.Right : (SwipeDirection?)null;
            if (swipe == null)
                return "swipe left|right|down [TEXT]";
            if (words.Length > 1)
            {
                var label = all.OfType<Label>().FirstOrDefault(l => LabelText(l).Contains(words[1], StringComparison.OrdinalIgnoreCase));
                for (Element e = label; e != null && !(e is Page); e = e.Parent)
                    if (e is View view && view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(s => s.Direction.HasFlag(swipe.Value)))
                    {
                        view.GestureRecognizers.OfType<SwipeGestureRecognizer>().ToList().ForEach(s => s.SendSwiped(view, swipe.Value));
                        return null;
                    }
                return "nothing to swipe: " + words[1];
            }
            var carousel = all.OfType<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>().FirstOrDefault(c => c.IsVisible);
            if (carousel == null)
                return "nothing to swipe";
            var position = carousel.Position + (swipe == SwipeDirection.Left ? 1 : -1);
            // A real swipe drags the carousel. Here Position moves by one directly, and nothing
            // happens past either end.
            if (position >= 0 && position < carousel.Count)
                carousel.Position = position;
            return null;
        }

        /// <summary>Subscribes to the pickers' focus requests: Focus() opens the picker on the screen, even when it is hidden.</summary>
        static void WatchPickers(Page page)
        {
            foreach (var picker in Descendants(page).OfType<VisualElement>().Where(e => e is Picker || e is DatePicker || e is TimePicker))
                if (watchedPickers.Add(picker))
                    picker.FocusChangeRequested += (s, e) =>
                    {
                        openPicker = e.Focus ? picker : null;
                        // The focus request is granted and IsFocused is set through the key got by
                        // reflection. The app therefore sees a focused picker, though no native
                        // picker dialog is shown as on Android.
                        picker.SetValue(isFocusedKey, e.Focus);
                        e.Result = true;
                    };
        }

        static string Set(string rest)
        {
            var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length < 2)
                return "set NAME VALUE";
            var all = Descendants(Leaf).OfType<VisualElement>().ToList();
            var field = all.FirstOrDefault(e => Describe(e) != null && (Name(e) == words[0]
                || (e is Entry en && en.Placeholder?.Contains(words[0]) == true) || (e is Editor ed && ed.Placeholder?.Contains(words[0]) == true)
                || (e.Parent is Layout<View> layout && layout.Children.OfType<Label>().Any(l => LabelText(l).Contains(words[0], StringComparison.OrdinalIgnoreCase)))));
            if (field == null)
                return "no field: " + words[0];
            var value = words[1];
            // IsFocused is turned on before the change and off after it, as tapping into the field
            // and leaving it would.
            field.SetValue(isFocusedKey, true);
            switch (field)
            {
                // Completed fires here after every set, where on a device it fires only when the
                // keyboard's done key is pressed.
                case Entry entry: entry.Text = value; entry.SendCompleted(); break;
                case Editor editor: editor.Text = value; editor.SendCompleted(); break;
                case Switch sw: sw.IsToggled = value == "on" || value == "true" || value == "1"; break;
                // The picker is set by item index, not by the item's text as a user would choose
                // it.
                case Picker picker: picker.SelectedIndex = int.Parse(value); break;
                case DatePicker date: date.Date = DateTime.Parse(value, CultureInfo.CurrentCulture); break;
                case TimePicker time: time.Time = TimeSpan.Parse(value, CultureInfo.InvariantCulture); break;
            }
            field.SetValue(isFocusedKey, false);
            if (openPicker == field)
                openPicker = null;
            return null;
        }
    }
}
