/*
 * Declares checks for whether location and Bluetooth are turned on, plus calls that open the
 * settings screen for each.
 */
namespace CalriNia
{
    public interface IPermissionHandler
    {
        void ShowBluetoothSetting();
        void ShowLocationSetting();
        bool IsLocationEnabled();
        bool IsBluetoothEnabled();
    }
}
