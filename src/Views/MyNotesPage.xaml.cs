/*
 * Shows the user's saved notes as a master-detail page. The master list (MasterPage) holds
 * CalendarDayNote items, and the detail pane shows one note wrapped in a NavigationPage. Selecting
 * an item builds a new detail view model and page, closes the flyout and clears the selection. At
 * construction, and after a delete message, the first note in NoteList is shown, or a hint page if
 * the list is empty.
 */
using DalneNia.Models;
using DalneNia.Services;
using DalneNia.TextHelper;
using DalneNia.ViewModels;
using DalneNia.Views.MyNotes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNotesPage : MasterDetailPage
    {
        public MyNotesPage()
        {
            InitializeComponent();

            // This detail has a null view model and is replaced at once by LoadFirstDetailPage.
            var detailPage = new NavigationPage(new MyNotesPageDetail(null));
            Detail = detailPage;

            LoadFirstDetailPage();
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
            // Both change messages refresh the master list first, so NoteList is current before
            // any detail page is chosen from it.
            MessagingCenter.Subscribe<string>(this, Constants.Msg_ChangeNotes, (msg) =>
            {
                // After a delete, the detail pane may still show the removed note, so it is reset
                // to the first remaining note or the hint page.
                if(msg.Equals(Constants.Msg_ChangeNotes_DeleteNote))
                {
                    MasterPage.viewModel.RefreshCommand.Execute(null);
                    LoadFirstDetailPage();
                    return;
                }
                // An added note only refreshes the list; the detail page that is open stays in
                // place.
                if(msg.Equals(Constants.Msg_ChangeNotes_AddNote))
                {
                    MasterPage.viewModel.RefreshCommand.Execute(null);
                }
            });
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as CalendarDayNote;
            // Setting SelectedItem to null below raises this event again with a null item, which
            // returns here.
            if (item == null)
                return;

            // update detail page
            Detail = GetDetailPage(item);
            IsPresented = false;
            // Clearing the selection lets the same note be tapped again to reopen it.
            MasterPage.ListView.SelectedItem = null;
        }

        private void LoadFirstDetailPage()
        {
            // load note detail page or info no element page
            if(MasterPage.viewModel.NoteList.Count > 0)
                Detail = GetDetailPage(MasterPage.viewModel.NoteList[0]);
            else
                Detail = GetNoElementPage();
        }

        /// <summary>
        /// The title puts the note's calendarDay_date after the fixed prefix.
        /// </summary>
        private NavigationPage GetDetailPage(CalendarDayNote item)
        {
            var viewmodel = new MyNotesPageDetailViewModel(item);
            var page = new MyNotesPageDetail(viewmodel);
            var navpage = new NavigationPage(page) {
                Style = (Style)Application.Current.Resources["GlobalLightNavigationPage"],
                Title = $"Notiz zum Blatt {item.calendarDay_date}"
            };
            return navpage;
        }

        private NavigationPage GetNoElementPage()
        {
            var page = new ContentPage { Title = "Deine Notizen" };
            var stack = new StackLayout() {
                Padding = new Thickness(20,20,20,20),
                Spacing = 20
            };
            stack.Children.Add(new Label {
                Text = "\uF02E",
                FontFamily = UISheetGenerator.IconFont,
                FontSize = 45,
                TextColor = (Color)Application.Current.Resources["GlobalColorAccent"],
                HorizontalOptions = LayoutOptions.Center,
            });
            stack.Children.Add(new Label {
                FontSize = (double)Application.Current.Resources["GlobalFontSizeText"],
                Text = "Links in der Seitenleiste findest du alle deine abgespeicherten Notizen..." + Environment.NewLine + Environment.NewLine +
                "Falls du einen Kalender installiert hast, kannst du neue Notizen über das Lesezeichensymbol am Ende eines jeden Kalenderblattes erstellen.",
            });
            // Index 1 is the explanatory label added just above; it uses black text in the light
            // theme and white in the dark theme.
            stack.Children[1].SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);
            page.Content = stack;
            var navpage = new NavigationPage(page) {
                Style = (Style)Application.Current.Resources["GlobalLightNavigationPage"],
                Title = "Deine Notizen"
            };
            return navpage;
        }
    }
}
