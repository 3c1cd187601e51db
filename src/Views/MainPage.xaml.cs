/*
 * Code-behind for a tabbed page whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalneNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : TabbedPage
    {
        public MainPage()
        {
            // Builds the XAML-declared tabs; named elements stay unset until this runs.
            InitializeComponent();
        }
    }
}
