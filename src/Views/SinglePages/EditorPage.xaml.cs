using System;
using DalneNia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views.SinglePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditorPage : ContentPage
    {
        public EditorPage(string text)
        {
            InitializeComponent();
            TextEditor.Text = text;
        }

        /// <summary>
        /// Hands the edited text to the subscriber of Msg_AddNoteText, then goes back.
        /// </summary>
        private async void Done_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send<string>(TextEditor.Text ?? string.Empty, Constants.Msg_AddNoteText);
            await Navigation.PopAsync();
        }
    }
}
