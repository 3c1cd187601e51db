/*
 * Shows all notes from the local database in an observable list. The constructor starts a load
 * without awaiting it, and the refresh command clears the list, reloads it and sets IsBusy around
 * the reload.
 */
using DalneNia.Models;
using DalneNia.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DalneNia.ViewModels
{
    public class MyNotesPageMasterViewModel : BaseViewModel
    {
        private string _headerImageUrl = string.Empty;

        public ObservableCollection<CalendarDayNote> NoteList { get; set; }
        public ICommand RefreshCommand { get; }
        public string HeaderImageUrl { get => _headerImageUrl; set => SetProperty(ref _headerImageUrl, value); }

        public MyNotesPageMasterViewModel()
        {
            NoteList = new ObservableCollection<CalendarDayNote>();
            RefreshCommand = new Command(ReloadAllNotes);
            // The task is discarded, so construction returns before the notes arrive, and an
            // exception from the load is not observed here.
            _ = LoadAllNotes();
        }

        private async Task LoadAllNotes()
        {
            var notes = await App.Database.GetAllCalendarDayNotes();
            // Cleared again after the read, so a load that overlaps another adds its notes once.
            NoteList.Clear();
            foreach (var note in notes)
            {
                NoteList.Add(note);
            }
        }

        /// <summary>
        /// Declared async void so it fits Command's Action parameter, which means callers cannot
        /// await it.
        /// </summary>
        private async void ReloadAllNotes()
        {
            IsBusy = true;

            NoteList.Clear();
            await LoadAllNotes();

            IsBusy = false;
        }
    }

}
