/*
 * Loads the page's compiled XAML, then makes a view model, built with the page's navigation, the
 * binding source for its controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationPage : ContentPage
    {
        public CalibrationPage()
        {
            InitializeComponent();
            BindingContext = new CalibrationPageViewModel(Navigation);
        }
    }
}
