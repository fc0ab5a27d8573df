/*
 * Commands for the credits page: OpenLinkCommand opens its string parameter as a URI in the system
 * handler, and OpenLicenseCommand shows its string parameter in an alert.
 */
using Acr.UserDialogs;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace CalriNia
{
    class CreditPageViewModel
    {
        public ICommand OpenLinkCommand { get; set; }
        public ICommand OpenLicenseCommand { get; set; }

        public INavigation Navigation { get; set; }

        public CreditPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            OpenLinkCommand = new Command<string>(OpenLink);
            OpenLicenseCommand = new Command<string>(OpenLicense);
        }

        private void OpenLicense(string license)
        {
            UserDialogs.Instance.Alert(license);
        }

        private void OpenLink(string uri)
        {
            // The Uri constructor throws on a relative or malformed string, so the command
            // parameter must be an absolute URI.
            Device.OpenUri(new Uri(uri));
        }
    }
}
