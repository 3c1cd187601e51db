/*
 * Code-behind for a notes master page that binds a new view model, exposes its XAML list view
 * publicly, and preselects the first note.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalneNia.Models;
using DalneNia.Views;
using DalneNia.ViewModels;

namespace DalneNia.Views.MyNotes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNotesPageMaster : ContentPage
    {
        public MyNotesPageMasterViewModel viewModel;
        public ListView ListView;

        public MyNotesPageMaster()
        {
            InitializeComponent();

            BindingContext = viewModel = new MyNotesPageMasterViewModel();
            // MenuItemsListView is only set once InitializeComponent has run.
            ListView = MenuItemsListView;

            // An empty list skips selection, since indexing it would throw.
            if (viewModel.NoteList.Count > 0)
            {
                ListView.SelectedItem = viewModel.NoteList[0];
            }
        }
    }
}
