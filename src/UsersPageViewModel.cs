/*
 * Backs the user list page. Users is loaded from the database when the view model is built and
 * again after each deletion. The commands open the detail page for a new or an existing user,
 * confirm and delete a user, or select a user as current. Deleting the current user clears the
 * current user and resets App.DataStorage; selecting a user makes it current. In both cases the
 * change is sent over App.BleCom while a device is connected. Selecting also stores the user's ID
 * as Settings.LastUser, starts App.DataStorage.LoadMeasurements in the background and rebuilds the
 * main page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Xamarin.Forms;

namespace CalriNia
{
    class UsersPageViewModel : INotifyPropertyChanged
    {

        #region Commands

        public ICommand AddUserCommand { get; set; }
        public ICommand DeleteUserCommand { get; set; }
        public ICommand EditUserCommand { get; set; }
        public ICommand ItemSelectedCommand { get; set; }

        #endregion

        public INavigation Navigation { get; set; }

        /// <summary>
        /// The whole list is replaced rather than edited, because a List raises no collection
        /// events and the page refreshes through PropertyChanged.
        /// </summary>
        public List<User> Users
        {
            get
            {
                return users;
            }

            private set
            {
                if(users == value)
                    return;
                users = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Starts empty, so the page binds to an empty list until the first load finishes.
        /// </summary>
        private List<User> users = new List<User>();
        
        public UsersPageViewModel(INavigation navigation)
        {
            Navigation = navigation;

            AddUserCommand = new Command(async () => await OpenUserDetailPage());
            DeleteUserCommand = new Command<User>(async x => await ConfirmDeletion(x));
            EditUserCommand = new Command<User>(async x => await OpenUserDetailPageForEdit(x));

            ItemSelectedCommand = new Command<User>(SelectUser);

            // The bound list is set on the UI thread.
            Device.BeginInvokeOnMainThread(async () => await LoadUsers());
        }

        /// <summary>
        /// Loads all users from the database and updates the user list
        /// </summary>
        public async Task LoadUsers()
        {
            // Goes through the Users setter, which raises PropertyChanged when a different list
            // arrives.
            Users = await App.DataStorage.Database.GetUsersAsync();
        }

        /// <summary>
        /// Navigates to the detail page to create a new user
        /// </summary>
        /// <returns>The user detail page.</returns>
        private async Task OpenUserDetailPage()
        {
            // A new, empty User is handed to the detail page to fill in.
            await Navigation.PushAsync(new UserDetailPage(new User()));
        }

        /// <summary>
        /// Asks the user, if he/she really wants to delete the given user
        /// </summary>
        /// <param name="user">User.</param>
        private async Task ConfirmDeletion(User user)
        {
            // The dialog title shows the username of the user about to be deleted.
            var config = new ConfirmConfig
            {
                Title = AppResources.Delete + ": " + user.Username,
                Message = AppResources.Dialog_ConfirmDeletion,
                OkText = AppResources.Dialog_Yes,
                CancelText = AppResources.Dialog_No
            };

            if (await UserDialogs.Instance.ConfirmAsync(config))
            {
                // When the deleted user is the current one, the current user is cleared and the
                // storage reset before the database row is removed.
                if (App.DataStorage.CurrentUser != null && user.ID == App.DataStorage.CurrentUser.ID)
                {
                    App.DataStorage.CurrentUser = null;
                    App.DataStorage.Reset();

                    if (App.BleCom.ConnectedDevice != null)
                    {
                        // A new User(true) is sent in place of the deleted current user.
                        App.BleCom.SendUserData(new User(true));
                    }
                }

                await App.DataStorage.Database.DeleteUserAsync(user);
                // Reloading after the delete drops the user from the bound list.
                await LoadUsers();
            }
        }

        /// <summary>
        /// Navigates to the detail page to display detailed information of a given user
        /// </summary>
        /// <returns>The user detail page.</returns>
        private async Task OpenUserDetailPageForEdit(User user)
        {
            await Navigation.PushAsync(new UserDetailPage(user));
        }

        private void SelectUser(User user)
        {
            // The current user is set before the background load starts and before the main page
            // is rebuilt.
            App.DataStorage.CurrentUser = user;

            // Stores only the ID of the chosen user.
            Settings.LastUser = user.ID;

            // The load is not awaited, so UpdateMainPage can run before the measurements have
            // finished loading.
            Task.Run(() => App.DataStorage.LoadMeasurements());

            if (App.BleCom.ConnectedDevice != null)
            {
                App.BleCom.SendUserData(user);
            }

            App.UpdateMainPage();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
