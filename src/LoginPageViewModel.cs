/*
 * Backs the login page, where Login_Command checks the entered PIN. A PIN made only of digits and
 * within 10000 to 11000 marks the UI settings as logged in and records the login time. It then
 * saves those settings to the database and rebuilds the main page. Any other input only shows a
 * Wrong PIN toast.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace CalriNia
{
    public class LoginPageViewModel
    {
        private string login_password;

        public ICommand Login_Command { get; set; }

        public string Login_Password
        {
            get
            {
                return login_password;
            }

            set
            {
                // Returns early on an equal value, so bindings get no change event for it.
                if (login_password == value)
                    return;
                login_password = value;
                OnPropertyChanged();
            }
        }

        public INavigation Navigation { get; set; }

        public LoginPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            Login_Command = new Command(Button_ClickedAsync);
        }

        /// <summary>
        /// The null test runs first, so an unset password is refused without throwing. The
        /// empty-string test is needed because All returns true for an empty string.
        /// </summary>
        private async void Button_ClickedAsync(object sender)
        {
            // TryParse turns down what int.Parse would throw on: digits of other scripts and
            // numbers too long for an int.
            if (login_password != null && login_password.All(char.IsDigit) && login_password != "" && int.TryParse(login_password, out int pin))
            {
                // Both ends are included: 10000 and 11000 are accepted, while 9999 and 11001 get
                // the Wrong PIN toast.
                if (pin <= 11000 && pin >= 10000)
                {
                    UserDialogs.Instance.Toast("Success");
                    App.uisettings.LoginSuccess = true;
                    App.uisettings.LoginDate = DateTime.Now;
                    // The save is awaited, so the settings are stored before UpdateMainPage runs.
                    await App.DataStorage.Database.SaveUISettingsAsync(App.uisettings);
                    App.UpdateMainPage();
                }
                else
                {

                    UserDialogs.Instance.Toast("Wrong PIN");
                }
            }
            else
            {

                UserDialogs.Instance.Toast("Wrong PIN");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
