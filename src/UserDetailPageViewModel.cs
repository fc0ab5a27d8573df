/*
 * Backs the page for creating or editing one user. It holds the User the page edits, together with
 * unit label strings that UnitUserCommand toggles between the metric and imperial entries of
 * Globals.SystemOfUnits. Toggling only changes the labels; ChangeUnits does not convert any of the
 * User's values. SaveUserCommand validates the user. If it is valid, the command saves it, makes
 * it the current user when its ID matches the current one (sending it to a connected device), and
 * pops the page. Otherwise it shows every validation message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Xamarin.Forms;

using FluentValidation;
using FluentValidation.Results;


namespace CalriNia
{
    class UserDetailPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as Metric and is flipped on each call to ChangeUnits.
        /// </summary>
        private Globals.SystemOfUnits.Unit currentUnit;

        public ICommand SaveUserCommand { get; set; }
        public ICommand UnitUserCommand { get; set; }

        public INavigation Navigation { get; set; }

        public string UnitName
        {
            get
            {
                return unitName;
            }

            private set
            {
                if(unitName == value)
                    return;
                unitName = value;
                OnPropertyChanged();
            }
        }

        public string UnitHeight
        {
            get
            {
                return unitHeight;
            }

            private set
            {
                if (unitHeight == value)
                    return;
                unitHeight = value;
                OnPropertyChanged();
            }
        }

        public string UnitWeight
        {
            get
            {
                return unitWeight;
            }

            private set
            {
                if (unitWeight == value)
                    return;
                unitWeight = value;
                OnPropertyChanged();
            }
        }

        public string UnitArterialLength
        {
            get
            {
                return unitArterialLength;
            }

            private set
            {
                if (unitArterialLength == value)
                    return;
                unitArterialLength = value;
                OnPropertyChanged();
            }
        }
        public User User
        {
            get
            {
                return user;
            }

            private set
            {
                if(user == value)
                    return;
                user = value;
                OnPropertyChanged();
            }
        }

        public List<string> SexList { get; set; } = new List<string>
        {
            AppResources.User_Sex_Female, AppResources.User_Sex_Male
        };

        private string unitName;
        private string unitHeight;
        private string unitWeight;
        private string unitArterialLength;

        private User user;

        public UserDetailPageViewModel(INavigation navigation, User user)
        {
            Navigation = navigation;

            SaveUserCommand = new Command(async () => await SaveUserToDatabase());
            UnitUserCommand = new Command(ChangeUnits);

            User = user;

            currentUnit = Globals.SystemOfUnits.Unit.Metric;

            // The unit name is a literal string, not a localized resource.
            UnitName = "Metric";
            // The length and weight tables are indexed by the unit's int value; for the metric
            // unit, height and arterial length use the same length entry.
            UnitHeight = Globals.SystemOfUnits.length[(int)currentUnit];
            UnitWeight = Globals.SystemOfUnits.weight[(int)currentUnit];
            UnitArterialLength = Globals.SystemOfUnits.length[(int)currentUnit];
        }

        private async Task SaveUserToDatabase()
        {
            var validator = new UserValidator();
            // Every rule of UserValidator is checked before anything is saved.
            ValidationResult results = validator.Validate(User);

            if (results.IsValid)
            {
                // The save happens first, so a valid user is stored even when it is not the
                // current user.
                await App.DataStorage.Database.SaveUserAsync(User);

                // Checking for null first means that, with no current user, the edited user is
                // saved but not made current. Matching by ID lets an edited object replace the
                // current one.
                if (App.DataStorage.CurrentUser != null && User.ID == App.DataStorage.CurrentUser.ID)
                {
                    App.DataStorage.CurrentUser = User;

                    // The user data is sent only while a device is connected.
                    if (App.BleCom.ConnectedDevice != null)
                    {
                        App.BleCom.SendUserData(User);
                    }
                }

                // The page is popped only after a valid save; on invalid input it stays open.
                await Navigation.PopAsync();
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                // Each failure message goes on its own line of the alert.
                foreach (ValidationFailure failure in results.Errors)
                    sb.AppendLine(failure.ErrorMessage);

                UserDialogs.Instance.Alert(sb.ToString(), AppResources.User_Validator_Invalid);
            }
        }

        private void ChangeUnits()
        {
            if (currentUnit == Globals.SystemOfUnits.Unit.Metric)
            {
                currentUnit = Globals.SystemOfUnits.Unit.Imperial;
                UnitName = "Imperial";
                // Imperial height reads the length entry one past the unit's own index, while
                // arterial length below uses the unit's index itself.
                UnitHeight = Globals.SystemOfUnits.length[(int)currentUnit + 1];
            }
            else
            {
                currentUnit = Globals.SystemOfUnits.Unit.Metric;
                UnitName = "Metric";
                UnitHeight = Globals.SystemOfUnits.length[(int)currentUnit];
            }

            // Weight and arterial length are set for both units after the branch, using the new
            // currentUnit.
            UnitWeight = Globals.SystemOfUnits.weight[(int)currentUnit];
            UnitArterialLength = Globals.SystemOfUnits.length[(int)currentUnit];
        }



        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
