using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailPage : ContentPage
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="UserDetailPage" /> class.
		/// </summary>
		/// <param name="user">Pass the selected as detail viewed user.</param>
		public UserDetailPage(User user)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the bound controls.
            BindingContext = new UserDetailPageViewModel(Navigation, user);
            // Setting ItemsSource through the binding can reset the picker's selection, so the
            // user's sex is applied again once the context is set.
            picSex.SelectedIndex = user.Sex;
        }
    }
}
