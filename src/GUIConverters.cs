/*
 * Converts bound values into what pages display: device state into flags and button text, devices
 * and users into names, numeric readings into text with a placeholder for 0, and strings into
 * booleans. Every converter is one-way, because ConvertBack throws NotSupportedException.
 * UserToStringConverter and CurrentUsernameToBoolConverter are linked by the Status_NoUser text:
 * the first produces it for a null user, and the second turns exactly that text into true.
 */
using Xamarin.Forms;
using System.Globalization;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System;

namespace CalriNia
{
    class DeviceStatusToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True when connected, and also when disconnected while App.BleCom holds no device;
            // any other state, or disconnected while BleCom still holds a device, gives false.
            if ((DeviceState)value == DeviceState.Connected)
                return true;
            if ((DeviceState)value == DeviceState.Disconnected && App.BleCom.ConnectedDevice == null)
                return true;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class DeviceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null device shows the same Display_Zero placeholder used for readings that are
            // still 0.
            if (value == null)
                return AppResources.Display_Zero;

            else
                return ((IDevice)value).Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    class DeviceStatusToButtonTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Connected offers the Disconnect text; every other state offers Connect.
            if ((DeviceState)value == DeviceState.Connected)
                return AppResources.Device_Disconnect;
            else
                return AppResources.Device_Connect;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class CurrentUsernameToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The comparison is exact, so a user whose name equals the Status_NoUser text also
            // gives true.
            if((string)value == AppResources.Status_NoUser)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class CalibrationDateToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, empty and non-string values give false before any parsing is tried.
            if(String.IsNullOrEmpty(value as string))
                return false;

            // Parsing uses the current culture, as does DateTime.ToString in DataStorage, which
            // builds this string. The test below is true once 14 or more days have passed: a date
            // 20 days back gives true, one 10 days back gives false, and the User default
            // DateTime.MinValue always gives true.
            DateTime calibrationdate = DateTime.Parse(value as string);

            // Check if it's 2 weeks since calibration
            if(DateTime.Now.AddDays(-14) >= calibrationdate)
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class ZeroToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Zero means no reading yet.
            if (value == null || System.Convert.ToInt32(value) == 0)
                return AppResources.Display_Zero;
            // A nonzero value prints through its own ToString, so 72 shows as "72".
            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class UserToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // CurrentUsernameToBoolConverter compares against this text.
            if (value == null)
                return AppResources.Status_NoUser;
            return ((User)value).Username;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    class SocToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A state of charge of 0 is what BleCom holds without a module.
            if (value == null || System.Convert.ToInt32(value) == 0)
                return AppResources.Display_Zero;
            // For example, 85 becomes "85 %".
            return value + " %";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Time to empty/full counts units of the battery's timebase; 0 is shown as no value.
    /// </summary>
    class TteTtfToStringConverter : ZeroToStringConverter
    {
    }

    class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True only for a non-empty string; null and non-string values give false because the
            // as cast yields null.
            return !String.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
