/*
 * Shows a single note together with the calendar sheet it is linked to, and lets the user edit,
 * save or delete it. The constructor binds the page to a view model, either the one passed in or a
 * new one. It then starts loading the calendar sheet without waiting for it. Note text is edited
 * on an EditorPage, and a one-time MessagingCenter subscription carries the edited text back,
 * stores it and saves. Saving and deleting both broadcast a note-change message. Closing pops the
 * modal stack if it holds a page, otherwise the navigation stack.
 */
using DalneNia.Services;
using DalneNia.TextHelper;
using DalneNia.ViewModels;
using DalneNia.Views.SinglePages;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views.MyNotes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyNotesPageDetail : ContentPage
	{
		MyNotesPageDetailViewModel viewModel;

		public MyNotesPageDetail(MyNotesPageDetailViewModel pageViewModel = null)
		{
			InitializeComponent();

			// The field and BindingContext always hold the same instance, so the XAML bindings and
			// the save and delete calls act on one note.
			if (pageViewModel == null)
                BindingContext = viewModel = new MyNotesPageDetailViewModel();
            else
                BindingContext = viewModel = pageViewModel;
			Init();
		}

		private void Init()
		{
			// The calendar load is started and discarded, so the page appears first and its StackL
			// children are filled in once loading finishes.
			NoteTextLabel.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () => await OpenEditorPage())
			});

            // Lade das verknüpfte Kalenderblatt
			_ = LoadAndShowCalendarDay();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// This applies only when the page's parent's parent is the application itself. The
			// empty-toolbar check keeps repeated appearances from adding a second "Fertig" item.
			if (Parent?.Parent == Application.Current && !ToolbarItems.Any())
			{
				var doneItem = new ToolbarItem
				{
					Text = "Fertig",
					Command = new Command(() => ToolbarItem_Clicked_Close(null, null))
				};
				ToolbarItems.Add(doneItem);
			}
		}

		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
            // This runs on every layout pass, so a width of 400 gives the title entry 200.
            NoteTitleEntry.WidthRequest = width * 0.5;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		public async Task SaveChanges(bool isClosing)
		{
			await viewModel.SaveChanges();
            // Informieren, dass sich an der Notiz was geändert hat
            MessagingCenter.Send(Constants.Msg_ChangeNotes_AddNote, Constants.Msg_ChangeNotes);

			// The change message is sent before any close, so listeners refresh even when the page
			// stays open.
			if (isClosing)
				await ClosePageAsync();
		}

        public async Task DeleteNote()
		{
			await viewModel.DeleteNote();
            // A deletion always closes the page, and listeners are told only after the pop
            // finishes.
            await ClosePageAsync();
            // Informieren, dass sich an der Notiz was geändert hat
            MessagingCenter.Send(Constants.Msg_ChangeNotes_DeleteNote, Constants.Msg_ChangeNotes);
		}

        private async Task LoadAndShowCalendarDay()
        {
            await viewModel.LoadCalendarDay();
            // Without a calendar day, the page gets a fixed title and a gray hint. Otherwise the
            // generated sheet views are appended after StackL's existing children.
            if (viewModel.CalendarDay != null)
            {
                // Setzen Sie den Titel der Seite
                Title = viewModel.CalendarDayNote.ListSubtitle;
                // Hole die Kalenderansicht vom Kalendertag
                var viewList = UISheetGenerator.GetViewList(viewModel.CalendarDay, null);
                // Füge alle UI-Elemente zur StackLayout hinzu
                foreach (var element in viewList)
                {
                    StackL.Children.Add(element);
                }
            } else
            {
                Title = "Notiz";
                StackL.Children.Add(new Label
                {
                    Text = "Das mit dieser Notiz verknüpfte Kalenderblatt wurde nicht gefunden. Bitte prüfe, ob der Kalender auf diesem Gerät installiert ist.",
                    TextColor = Color.Gray
                });
            }
        }

		private async Task OpenEditorPage()
        {
			MessagingCenter.Subscribe<string>(this, Constants.Msg_AddNoteText, async (noteText) =>
			{
				// Unsubscribing first makes one editor result cause exactly one save, and each new
				// editor opening subscribes again.
				MessagingCenter.Unsubscribe<string>(this, Constants.Msg_AddNoteText);

                this.viewModel.NoteText = noteText;
				await this.SaveChanges(isClosing: false);
			});

			var editorPage = new EditorPage(viewModel.NoteText) { Title = "Notiztext" };
			await this.Navigation.PushAsync(editorPage);
        }

		private async Task ClosePageAsync()
		{
			if (Navigation.ModalStack.Count > 0)
				await Navigation.PopModalAsync();
			else
				await Navigation.PopAsync();
		}

		private async void Handle_Completed(object sender, EventArgs e)
		{
			await SaveChanges(isClosing: false);
		}

		private async void Handle_Deleted(object sender, EventArgs args)
		{
			await DeleteNote();
		}

		private async void Handle_Clicked(object sender, EventArgs e)
		{
			await OpenEditorPage();
		}

		private async void ToolbarItem_Clicked_Close(object sender, EventArgs e)
		{
			await this.SaveChanges(isClosing: true);
		}
	}
}
