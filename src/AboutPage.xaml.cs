/*
 * Loads the compiled XAML layout, then binds a view model built from this page's navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
            this.BindingContext = new AboutPageViewModel(this.Navigation);
        }
    }
}
