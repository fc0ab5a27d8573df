using System;
using System.Threading.Tasks;
using Plugin.Permissions;
using Xamarin.Forms;
using Plugin.Permissions.Abstractions;
using Acr.UserDialogs;

namespace CalriNia
{
    public class Permissions
    {
        /// <summary>
        /// Shows the Bluetooth settings on user's device.
        /// </summary>
        /// <returns></returns>
        public async Task ShowBluetoothSetting()
        {
            // Alerts first and opens the system settings only after the user dismisses the dialog.
            if (!DependencyService.Get<IPermissionHandler>().IsBluetoothEnabled())
            {
                await UserDialogs.Instance.AlertAsync(AppResources.Permissions_EnableBT, AppResources.Dialog_Warning, AppResources.Dialog_OK);
                DependencyService.Get<IPermissionHandler>().ShowBluetoothSetting();
            }
        }

        /// <summary>
        /// Shows the location settings on user's device.
        /// </summary>
        /// <returns></returns>
        public async Task ShowLocationSetting()
        {
            if (!DependencyService.Get<IPermissionHandler>().IsLocationEnabled())
            {
                await UserDialogs.Instance.AlertAsync(AppResources.Permissions_EnableLocation, AppResources.Dialog_Warning, AppResources.Dialog_OK);
                DependencyService.Get<IPermissionHandler>().ShowLocationSetting();
            }

        }

        /// <summary>
        /// Checks storage permission for saving .CSV files and requests it if permission is not already granted.
        /// </summary>
        /// <returns>True if permission is granted. False otherwise.</returns>
        public async Task<bool> CheckStoragePermission()
        {
            // Returns true only when Storage ends up granted; any other status or an exception
            // returns false.
            try
            {
                // Check if permission has already been granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    // Handle if explanation is required, e.g first time requesting permission.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Storage))
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.Permissions_ExternalStorage, AppResources.Dialog_Warning, AppResources.Dialog_OK);
                    }

                    // Request permission.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    // If the result lacks the key, the earlier non-granted status is kept and
                    // false is returned.
                    if (results.ContainsKey(Permission.Storage))
                        status = results[Permission.Storage];

                    // Handle request permission response.
                    if (status == PermissionStatus.Granted)
                        return true;
                    return false;
                }
                else if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Checks location permission and requests it if permission is not already granted.
        /// </summary>
        /// <returns>True if permission is granted. False otherwise.</returns>
        public async Task<bool> CheckLocationPermission()
        {
            // Same flow as CheckStoragePermission, for Location.
            try
            {
                // Check if permission has already been granted.
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                if (status != PermissionStatus.Granted)
                {
                    // Handle if explanation is required, e.g first time requesting permission.
                    if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location))
                    {
                        await UserDialogs.Instance.AlertAsync(AppResources.Permissions_Location, AppResources.Dialog_Warning, AppResources.Dialog_OK);
                    }

                    // Request permission.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                    if (results.ContainsKey(Permission.Location))
                        status = results[Permission.Location];

                    // Handle request permission response.
                    if (status == PermissionStatus.Granted)
                        return true;
                    return false;
                }
                else if (status == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
    }
}
