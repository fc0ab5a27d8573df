/*
 * Backs the about page: CreditsCommand pushes a new CreditPage onto the INavigation handed in by
 * the page, so the credits open as a stacked page.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace CalriNia
{
    class AboutPageViewModel
    {
        public ICommand CreditsCommand { get; set; }

        public INavigation Navigation { get; set; }

        public AboutPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            CreditsCommand = new Command(async () => await OpenCreditPage());
        }

        private async System.Threading.Tasks.Task OpenCreditPage()
        {
            await Navigation.PushAsync(new CreditPage());
        }
    }
}
