using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalriNia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            InitializeComponent();
            // Row buttons bind to the commands through this page's BindingContext.
            BindingContext = new UsersPageViewModel(Navigation);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Shows what the detail page has just saved.
            await ((UsersPageViewModel)BindingContext).LoadUsers();
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((UsersPageViewModel)BindingContext).ItemSelectedCommand.Execute(e.Item);
        }
    }
}
