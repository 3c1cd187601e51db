/*
 * Edits one note. The constructor copies title and text into bindable properties, SaveChanges
 * writes them back into the same note object before storing it, DeleteNote removes it, and
 * LoadCalendarDay looks up the day the note belongs to. Passing no note creates an empty one, so
 * this also serves for new notes.
 */
using DalneNia.Models;
using System;
using System.Threading.Tasks;

namespace DalneNia.ViewModels
{
    public class MyNotesPageDetailViewModel : BaseViewModel
    {
        private string _noteText = string.Empty;
        private string _noteTitle = string.Empty;
        public CalendarDayNote CalendarDayNote { get; set; }
        public CalendarDay CalendarDay { get; set; }
        public string NoteText { get => _noteText; set => SetProperty(ref _noteText, value); }
        public string NoteTitle { get => _noteTitle; set => SetProperty(ref _noteTitle, value); }

        public MyNotesPageDetailViewModel(CalendarDayNote calendarDayNote = null)
        {
            if (calendarDayNote == null)
                calendarDayNote = new CalendarDayNote();

            CalendarDayNote = calendarDayNote;
            NoteText = CalendarDayNote.noteText;
            NoteTitle = CalendarDayNote.noteTitle;
        }

        public async Task SaveChanges()
        {
            // Edits stay in NoteText and NoteTitle until this copy, so leaving without saving
            // keeps the note object as it was.
            CalendarDayNote.noteText = NoteText;
            CalendarDayNote.noteTitle = NoteTitle;
            await App.Database.InsertOrUpdateCalendarDayNote(CalendarDayNote);
        }

        public async Task DeleteNote()
        {
            await App.Database.DeleteCalendarDayNote(CalendarDayNote);
        }

        public async Task LoadCalendarDay()
        {
            // The stored date must parse. Otherwise CalendarDay keeps its previous value, which is
            // null on a fresh view model, and no lookup is made.
            if (DateTime.TryParse(CalendarDayNote.calendarDay_date, out var day))
            {
                CalendarDay = await App.Database.GetCalendarDayAndChildrenWhereCalendarAsync(CalendarDayNote.calendar_id, day);
            }
            else
            {
                await Task.CompletedTask;
            }
        }
    }
}
