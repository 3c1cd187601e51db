/*
 * Shows the day's calendar sheets as a vertical stack of frames, filled from SheetHomeViewModel
 * through ReloadCalendarDaysAsync and then built by AddSheets and AddSheetsToView. The first sheet
 * drives the page header: the header image, the day name, the date and the calendar name. Every
 * later sheet gets its own image banner with share, read and info buttons. After the sheets, one
 * tip card is appended. Its text depends on how many days were loaded and on OnlineMode. Messages
 * subscribed in the constructor and the first OnAppearing trigger reloads. Two gesture recognizers
 * are created once and shared by all generated views. All navigation to a day goes through
 * OpenSheetsPage.
 */
using DalneNia.CalendarHelper;
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.TextHelper;
using DalneNia.ViewModels;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SheetHomePage : ContentPage
    {
        /// <summary>
        /// Used both as the gap between sheets and as vertical sheet padding: 15 on phones and 60
        /// on every other idiom. It is computed once per process.
        /// </summary>
        private static readonly int DefaultPadding = Device.Idiom == TargetIdiom.Phone ? 15 : 60;

        /// <summary>
        /// Shared by all instances. GetRandomCalendarImageUrl is the only code here that uses it.
        /// </summary>
        static readonly Random random = new Random();

        SheetHomeViewModel viewModel;
        /// <summary>
        /// One instance is attached to every text view of every sheet. Its handler expects the
        /// sender to be a ContentView whose BindingContext is the text to share.
        /// </summary>
        TapGestureRecognizer textTap;
        /// <summary>
        /// One instance is attached to every sheet frame. Frame derives from ContentView, so the
        /// cast in the handler works, and the frame's BindingContext is set to its CalendarDay.
        /// </summary>
        SwipeGestureRecognizer sheetSwipe;

        public SheetHomePage()
        {
            this.InitializeComponent();

            SheetStackLayout.Spacing = DefaultPadding;
            // The field and the BindingContext hold the same instance, so the header texts set in
            // AddSheetsToView show up in the XAML bindings.
            BindingContext = viewModel = new SheetHomeViewModel();

            AddScrollListener();

            // After a calendar is added, the page does a full reload and then jumps to the top
            // without animation, so the new first sheet is visible.
            MessagingCenter.Subscribe<string>(this, Constants.Msg_AddCalendar, async (message) =>
            {
                await LoadAndAddSheets();
                await ScrollView.ScrollToAsync(0, 0, false);
            });

            // On resume, the page reloads only if the first sheet no longer matches today's day
            // and month.
            MessagingCenter.Subscribe<string>(this, Constants.Msg_OnResume, async (message) =>
            {
                await LoadAndAddSheets(true);
            });

            // A double tap is required, so single taps still reach the buttons and the scrolling.
            textTap = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 2,
            };
            sheetSwipe = new SwipeGestureRecognizer()
            {
                Direction = SwipeDirection.Left,
            };

            textTap.Tapped += async (sender, e) =>
            {
                var view = (ContentView)sender;
                var fullText = (string)view.BindingContext;

                // Passing null as the day and the bound string as the text shares just that text
                // block.
                await FunctionsService.ShareMenu(null, fullText);
            };

            sheetSwipe.Swiped += async (sender, e) =>
            {
                var view = (ContentView)sender;
                var calendarDay = (CalendarDay)view.BindingContext;
                // DateTime.Parse reads the stored date string with the current culture and throws
                // if it cannot be parsed.
                var calendarDate = DateTime.Parse(calendarDay.date);

                // A left swipe opens the following day in the sheets page. For example, a sheet
                // for the last day of a month opens the first day of the next month.
                await OpenSheetsPage(calendarDay.calendar, calendarDate.AddDays(1));
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The stack is empty only before the first load. isFirst=true skips the clear in
            // AddSheetsToView. The task is not awaited, so OnAppearing returns at once.
            if (SheetStackLayout.Children.Count == 0)
                _ = LoadAndAddSheets(false, true);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Size changes include rotation, which can move the safe-area insets, so the padding
            // is recomputed each time.
            SetSafeBorders();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void OpenCalendarsPageClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CalendarsPage());
        }

        /// <summary>
        /// onlyIfNewDay skips the reload while the first sheet still shows today's day and month.
        /// With no days loaded, the page always reloads. isFirst is passed through to AddSheets.
        /// </summary>
        public async Task LoadAndAddSheets(bool onlyIfNewDay = false, bool isFirst = false)
        {
            if (onlyIfNewDay && viewModel.CalendarDays.Count > 0)
            {
                var today = DateTime.Now;

                // The first loaded day is taken as the reference for today's sheet.
                var firstSheetDate = DateTime.Parse(viewModel.CalendarDays.First().date);

                // Day and month are compared. The year is not, since a sheet carries its
                // calendar's year.
                if (today.Day != firstSheetDate.Day || today.Month != firstSheetDate.Month)
                {
                    await viewModel.ReloadCalendarDaysAsync();
                    AddSheets(isFirst);
                }
            }
            else
            {
                await viewModel.ReloadCalendarDaysAsync();
                AddSheets(isFirst);
            }
        }

        /// <summary>
        /// Builds the sheets and then appends exactly one info card. For one day the card is a tip
        /// that depends on OnlineMode. For two or more days it is a settings hint. For zero days it
        /// is a no-calendars notice.
        /// </summary>
        public void AddSheets(bool isFirst = false)
        {
            var count = viewModel.CalendarDays.Count;

            if (count > 0)
            {
                AddSheetsToView(viewModel.CalendarDays, isFirst);

                if (count == 1)
                {
                    if (!viewModel.OnlineMode)
                    {
                        AddInfoToView("Tipp: Du kannst auch ältere, preislich reduzierte Kalender laden, um sie hier in der \"Heute\"-Übersicht täglich neu zu entdecken! Klicke dazu oben auf das Kiosk-Symbol.", "\uF7B6");
                    }
                    else
                    {
                        AddInfoToView("Tipp: Wenn du diesen Kalender installierst, kannst du ihn auch offline nutzen und durchblättern." + System.Environment.NewLine +
                        "Außerdem kann er dich dann jeden Morgen an die tägliche Lese erinnern. Probiere es aus! Klicke dazu oben auf das Kiosk-Symbol.", "\uF11E");
                    }
                }
                else
                {
                    AddInfoToView("Passe die hier angezeigten Kalender in den Einstellungen an.", "\uF7B6");
                }
            }
            else
            {
                // The clear is needed here because AddSheetsToView, which normally clears the
                // stack, is not called on this path.
                SheetStackLayout.Children.Clear();
                AddInfoToView("Leider hast du keine Offline-Kalender installiert. Bitte stelle eine Internetverbindung her, damit das aktuelle Kalenderblatt geladen werden kann. Zum Installieren eines Kalenders, klicke danach oben auf das Kiosk-Symbol.", "\uF1EB");
            }
        }

        /// <summary>
        /// Unless isFirst is set, the stack is cleared first, so a reload replaces the sheets
        /// instead of appending to them. Index 0 becomes the main sheet tied to the page header.
        /// Every other index gets an image banner built by GetInfoView. The frames are collected
        /// first and added together at the end.
        /// </summary>
        public void AddSheetsToView(List<CalendarDay> calendarDays, bool isFirst = false)
        {
            if (!isFirst)
                SheetStackLayout.Children.Clear();

            var viewList = new List<View>();

            for (int i = 0; i < calendarDays.Count; i++)
            {
                var calendarDay = calendarDays[i];
                var calendarDate = DateTime.Parse(calendarDay.date);

                if (i == 0)
                {
                    // The first sheet has no banner of its own. It reuses the header image's
                    // source.
                    var imageSource = SetHeaderImage(calendarDay.calendar);

                    // A calendar from an earlier year prefixes the weekday with "Damals: ". For
                    // example, last year's calendar is marked, and this year's is not.
                    if (calendarDate.Year < DateTime.Now.Year)
                        viewModel.DayNameFirst = "Damals: " + calendarDate.ToString("dddd");
                    else
                        viewModel.DayNameFirst = calendarDate.ToString("dddd");

                    // Gives the day number and the full month name in the current culture, for
                    // example "3. Mai" under German settings.
                    viewModel.DayNameSecond = calendarDate.ToString("d. MMMM");
                    viewModel.Year = calendarDate.ToString("yyyy");
                    viewModel.CalendarName = calendarDay.calendar?.product?.title;

                    var frame = new Frame
                    {
                        IsClippedToBounds = true,
                        Margin = 0,
                        Padding = 0,
                        HasShadow = false,
                        Style = (Style)Application.Current.Resources["GlobalSheetFrameStyle"]
                    };

                    var stack = new StackLayout
                    {
                        Padding = new Thickness(0, DefaultPadding, 0, DefaultPadding), //15 60
                        Margin = 0,
                        Spacing = 5,
                    };

                    var views = UISheetGenerator.GetViewList(calendarDay, imageSource);

                    foreach (var view in views)
                    {
                        // The same recognizer instance is added to many views. Each tap reports
                        // the tapped view as sender.
                        view.GestureRecognizers.Add(textTap);
                        stack.Children.Add(view);
                    }

                    // Previous and next day buttons appear only in offline mode.
                    if (!viewModel.OnlineMode)
                        SetContextButtons(calendarDay, calendarDate, stack);

                    // The swipe handler reads the CalendarDay back from here.
                    frame.BindingContext = calendarDay;
                    frame.GestureRecognizers.Add(sheetSwipe);
                    frame.Content = stack;

                    viewList.Add(frame);
                }
                else
                {
                    // Each later sheet picks its own random image from its calendar's image set.
                    var imageUrl = GetRandomCalendarImageUrl(calendarDay.calendar);

                    var image = new CachedImage
                    {
                        Source = imageUrl,
                        CacheDuration = TimeSpan.FromDays(365),
                        DownsampleWidth = SheetStackLayout.Width,
                        Opacity = 0.8,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Aspect = Aspect.AspectFill,
                    };


                    var frame = new Frame
                    {
                        IsClippedToBounds = true,
                        Margin = 0,
                        Padding = 0,
                        HasShadow = false,
                        Style = (Style)Application.Current.Resources["GlobalSheetFrameStyle"]
                    };

                    // There is no top padding, so the banner sits flush against the frame's top
                    // edge.
                    var stack = new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, DefaultPadding),
                        Margin = 0,
                        Spacing = 5,
                    };

                    // The banner is requested 160 units high.
                    var viewInfo = GetInfoView(calendarDay, calendarDate, image, 160);
                    
                    // The text views get the same image source as the banner.
                    var views = UISheetGenerator.GetViewList(calendarDay, image.Source);

                    stack.Children.Add(viewInfo);

                    foreach (var view in views)
                    {
                        view.GestureRecognizers.Add(textTap);
                        stack.Children.Add(view);
                    }

                    if (!viewModel.OnlineMode)
                        SetContextButtons(calendarDay, calendarDate, stack);



                    frame.BindingContext = calendarDay;
                    frame.GestureRecognizers.Add(sheetSwipe);
                    frame.Content = stack;

                    viewList.Add(frame);
                }
            }

            foreach (var view in viewList)
            {
                SheetStackLayout.Children.Add(view);
            }
        }

        /// <summary>
        /// Appends a card after whatever is already in the stack. The icon is a disabled
        /// transparent button drawn with the icon font, and the message is in a centered label
        /// beside it.
        /// </summary>
        public void AddInfoToView(string infoText, string iconUnicode)
        {
            var frame = new Frame
            {
                IsClippedToBounds = true,
                CornerRadius = 15,
                Margin = 0,
                Padding = 0,
                HasShadow = false,
                Style = (Style)Application.Current.Resources["GlobalSheetFrameStyle"]
            };

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(DefaultPadding, DefaultPadding, DefaultPadding, DefaultPadding),
                Margin = 0,
                Spacing = 5,
                WidthRequest = 350,
            };

            var icon = new Button
            {
                Text = iconUnicode,
                FontFamily = UISheetGenerator.IconFont,
                FontSize = 35,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsEnabled = false,
            };

            var label = new Label
            {
                Text = infoText,
                FontSize = 15,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            stack.Children.Add(icon);
            stack.Children.Add(label);

            frame.Content = stack;

            SheetStackLayout.Children.Add(frame);
        }

        /// <summary>
        /// Points the page header at a random image of the calendar, cached for 365 days. It
        /// returns the header's Source so the first sheet's content can reuse the same image.
        /// </summary>
        public ImageSource SetHeaderImage(Calendar calendar)
        {
            var imageUrl = GetRandomCalendarImageUrl(calendar);
            HeaderImage.CacheDuration = TimeSpan.FromDays(365);
            HeaderImage.DownsampleToViewSize = true;
            HeaderImage.Source = imageUrl;

            return HeaderImage.Source;
        }

        /// <summary>
        /// Builds the share, read and info buttons for one sheet. It then hands them to
        /// UISheetGenerator.GetInfoView together with the calendar title, the year difference, the
        /// image and the requested height.
        /// </summary>
        public Grid GetInfoView(CalendarDay calendarDay, DateTime calendarDate, CachedImage image, int height)
        {
            var buttonStack = new StackLayout
            {
                Padding = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            var buttonShare = new Button
            {
                Text = "\uF064",
                FontSize = 20,
                FontFamily = UISheetGenerator.IconFont,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
            };

            var buttonRead = new Button
            {
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            buttonRead.SetDynamicResource(VisualElement.StyleProperty, "GlobalPlayerButton");

            var buttonInfo = new Button
            {
                Text = "\uF783",
                FontSize = 20,
                FontFamily = UISheetGenerator.IconFont,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                TextColor = Color.White,
            };

            // A one-item playlist, so this button reads only this sheet.
            var playlist = new List<CalendarDay>
            {
                calendarDay
            };


            buttonShare.Command = new Command(async () => await FunctionsService.ShareMenu(calendarDay, null));
            buttonRead.Command = new Command(async () =>
            {
                // RotateTo is not awaited, so the spin plays while reading starts or stops.
                buttonRead.RotateTo(buttonRead.Rotation + 360, 1000, Easing.CubicInOut);
                await FunctionsService.StartStopReadingAsync(playlist);
            });
            // The info button opens this date in the sheets page with the date picker shown.
            buttonInfo.Command = new Command(async () => await OpenSheetsPage(calendarDay.calendar, calendarDate, true));


            buttonStack.Children.Add(buttonShare);
            buttonStack.Children.Add(buttonRead);
            buttonStack.Children.Add(buttonInfo);

            // This is 0 for a current-year calendar and 1 for last year's, for example.
            var yearDiff = DateTime.Now.Year - calendarDate.Year;

            var grid = UISheetGenerator.GetInfoView(calendarDay?.calendar?.product?.title, yearDiff, buttonStack, image, calendarDay?.calendar, height);

            return grid;
        }

        /// <summary>
        /// Appends a row to stackL with a previous-day button, a note button and a next-day button.
        /// The two day buttons open the sheets page one day before or after calendarDate.
        /// </summary>
        private void SetContextButtons(CalendarDay calendarDay, DateTime calendarDate, StackLayout stackL)
        {
            var dateBefore = calendarDate.AddDays(-1);
            var dateNext = calendarDate.AddDays(1);

            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(0, 10, 0, 10)
            };

            var commandNext = new Command(async () => await OpenSheetsPage(calendarDay.calendar, dateNext));
            var commandBefore = new Command(async () => await OpenSheetsPage(calendarDay.calendar, dateBefore));

            var buttonBefore = new Button
            {
                Text = "vorheriger Tag",
                Command = commandBefore,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };

            // Black text in the light theme, and the accent color from the app resources in the
            // dark theme.
            buttonBefore.SetAppThemeColor(Button.TextColorProperty, Color.Black, (Color)Xamarin.Forms.Application.Current.Resources["GlobalColorAccent"]);

            var buttonNext = new Button
            {
                Text = "nächster Tag",
                Command = commandNext,
                BackgroundColor = Color.Transparent,
                Padding = 0,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            buttonNext.SetAppThemeColor(Button.TextColorProperty, Color.Black, (Color)Xamarin.Forms.Application.Current.Resources["GlobalColorAccent"]);

            var noteBtn = new Button
            {
                FontSize = 20,
                Padding = 0,
                HeightRequest = 20,
                WidthRequest = 20,
            };

            // The note button is set up asynchronously and not awaited, so it may finish after the
            // row is displayed.
            _ = FunctionsService.GenerateCalendarDayNoteButton(calendarDay, Navigation, noteBtn, (Color)Xamarin.Forms.Application.Current.Resources["GlobalColorPrimary"]);

            // Navigation stops at the calendar year. On the first day of the year the previous-day
            // button is disabled, and on the last day the next-day button is disabled. Only one of
            // the two can apply, since a year has more than two days.
            if (dateBefore.Year != calendarDate.Year)
            {
                buttonBefore.IsEnabled = false;
            }
            else if (dateNext.Year != calendarDate.Year)
            {
                buttonNext.IsEnabled = false;
            }

            stack.Children.Add(buttonBefore);
            stack.Children.Add(noteBtn);
            stack.Children.Add(buttonNext);

            stackL.Children.Add(stack);
        }

        /// <summary>
        /// Spins the button and passes a playlist holding only the first day to
        /// StartStopReadingAsync. Nothing is passed when no days are loaded.
        /// </summary>
        private async void ReadFirstSheet(object sender, EventArgs e)
        {
            var button = (Button)sender;
            button.RotateTo(button.Rotation + 360, 1000, Easing.CubicInOut);

            if (viewModel.CalendarDays != null && viewModel.CalendarDays.Any())
            {
                var playlist = new List<CalendarDay>
                {
                    viewModel.CalendarDays.FirstOrDefault()
                };

                await FunctionsService.StartStopReadingAsync(playlist);
            }
        }

        /// <summary>
        /// Shares the first loaded day as a whole sheet, since no separate text is given.
        /// </summary>
        private async void ShareFirstSheet(object sender, EventArgs e)
        {
            if (viewModel.CalendarDays != null && viewModel.CalendarDays.Count > 0)
            {
                var firstCalendarDay = viewModel.CalendarDays.FirstOrDefault();

                await FunctionsService.ShareMenu(firstCalendarDay, null);
            }
        }

        /// <summary>
        /// Passes every loaded day as one playlist, in list order.
        /// </summary>
        private async void Button_ReadAll_Clicked(object sender, EventArgs e)
        {
            PlayAllButton.RotateTo(PlayAllButton.Rotation + 360, 1000, Easing.CubicInOut);

            if (viewModel.CalendarDays != null && viewModel.CalendarDays.Any())
            {
                await FunctionsService.StartStopReadingAsync(viewModel.CalendarDays);
            }
        }

        /// <summary>
        /// Gives the header a parallax effect. Below ScrollY 300, the header moves down by 0.4 of
        /// the scroll distance and grows by 0.0005 per unit. For example, ScrollY 200 gives an
        /// offset of 80 and a scale of 1.1. Past 300 the last values stay. The 10 ms animations are
        /// started without being awaited.
        /// </summary>
        public void AddScrollListener()
        {
            ScrollView.Scrolled += (sender, e) =>
            {
                if (e.ScrollY < 300)
                    Task.WhenAny(new Task<bool>[]
                        {
                            HeaderImage.TranslateTo(0,e.ScrollY * 0.4, 10),
                            HeaderImage.ScaleTo(1 + (e.ScrollY * 0.0005), 10),
                        });
            };

        }


        /// <summary>
        /// Tries to push the sheets page for the given date. If that reports failure, the page
        /// shows busy and lets HandleCalendarHelper ask about a forced update of the calendar's
        /// days. Busy is cleared after that finishes.
        /// </summary>
        public async Task OpenSheetsPage(Calendar calendar, DateTime dateToOpen, bool showDatePicker = false)
        {
            var success = await HandleCalendarHelper.OpenCalendarPushAsync(this, calendar, dateToOpen, showDatePicker);

            if (!success)
            {
                viewModel.IsBusy = true;
                await HandleCalendarHelper.AskAndForceCalendarDayUpdate(this, viewModel.DataStore, calendar);
                viewModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the first sheet's date with the date picker shown. It does nothing when no days
        /// are loaded.
        /// </summary>
        private async void OpenDateFirstSheet(object sender, EventArgs e)
        {
            if (viewModel.CalendarDays.Any())
            {
                var calendarDay = viewModel.CalendarDays.First();

                await OpenSheetsPage(calendarDay.calendar, DateTime.Parse(calendarDay.date), true);
            }
        }

        /// <summary>
        /// Picks one image uniformly, since Next(count) returns 0 to count-1. A null or empty image
        /// set falls back to Constants.Default_ImageUrl.
        /// </summary>
        public static string GetRandomCalendarImageUrl(Calendar calendar)
        {
            if (calendar.imageSet != null && calendar.imageSet.Count > 0)
            {
                return calendar.imageSet[random.Next(calendar.imageSet.Count)].Url;
            }
            else
            {
                return Constants.Default_ImageUrl;
            }
        }

        /// <summary>
        /// Applies the larger of the left and right iOS safe-area insets to both sides, so the
        /// sheets stay centered. For example, left 44 and right 0 give 44 on both sides. Top and
        /// bottom stay 0, and without side insets the padding is zero.
        /// </summary>
        public void SetSafeBorders()
        {
            var safeInsets = new Thickness(0);
            var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());

            if (insets.Left > 0 || insets.Right > 0)
            {
                if (insets.Left > insets.Right)
                {
                    safeInsets.Left = insets.Left;
                    safeInsets.Right = insets.Left;
                }
                else
                {
                    safeInsets.Left = insets.Right;
                    safeInsets.Right = insets.Right;
                }
            }

            SheetStackLayout.Padding = safeInsets;
        }
    }
}
