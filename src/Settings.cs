/*
 * Persists app preferences through the Plugin.Settings store returned by CrossSettings.Current.
 * Each property reads with GetValueOrDefault, which returns the matching default until a value has
 * been written, and writes with AddOrUpdateValue. The key is the property name taken through
 * nameof, except for GeneralSettings, which uses SettingsKey, so renaming a property leaves values
 * stored under the old name unreachable. DataStorage reads LastUser and Logging when it loads the
 * user and records measurements.
 */
using System;

using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;

using System.Collections.Generic;

namespace CalriNia
{
    public static class Settings
    {
        private const string SettingsKey = "settings_key";
        private static readonly string SettingsDefault = string.Empty;
        private static readonly Guid GuidDefault = Guid.Empty;
        /// <summary>
        /// Public because DataStorage compares LastUser against it and skips loading any user or
        /// measurements while the two are equal.
        /// </summary>
        public static readonly int UserDefault = -1;
        /// <summary>
        /// RealTime, Logging, DemoData and Reconnect all read as false until first set.
        /// </summary>
        private static readonly bool RealTimeDefault = false;
        private static readonly bool LoggingDefault = false;
        private static readonly bool DemoDataDefault = false;
        private static readonly bool ReconnectDefault = false;
        private static readonly int TimeframeDefault = 0;
        private static readonly int RegionDefault = 0;
        private static readonly int ZoomDefault = 0;
        private static readonly int LanguageDefault = 0;
        private static readonly int NotificationMorningDefault = 480;
        private static readonly int NotificationEveningDefault = 1200;


        /// <summary>
        /// Fetched anew on every access rather than kept in a field.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        /// <summary>
        /// Unique identifier for next connection.
        /// </summary>
        public static Guid LastGuid
        {
            // Returns GuidDefault until a device identifier has been stored.
            get => AppSettings.GetValueOrDefault(nameof(LastGuid), GuidDefault);
            set => AppSettings.AddOrUpdateValue(nameof(LastGuid), value);
        }

        /// <summary>
        /// Identifier of last user logged in to.
        /// </summary>
        public static int LastUser
        {
            // DataStorage passes this ID both to GetUserAsync and to GetMeasurementsAsync, so the
            // loaded user and that user's measurements come from the same stored value.
            get => AppSettings.GetValueOrDefault(nameof(LastUser), UserDefault);
            set => AppSettings.AddOrUpdateValue(nameof(LastUser), value);
        }

        /// <summary>
        /// Preferred statistics.
        /// </summary>
        public static bool RealTime
        {
            get => AppSettings.GetValueOrDefault(nameof(RealTime), RealTimeDefault);
            set => AppSettings.AddOrUpdateValue(nameof(RealTime), value);
        }

        /// <summary>
        /// Save measurements to the database.
        /// </summary>
        public static bool Logging
        {
            // When false, DataStorage still adds each incoming measurement to the current user's
            // in-memory list but does not save it to the database.
            get => AppSettings.GetValueOrDefault(nameof(Logging), LoggingDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Logging), value);
        }

        /// <summary>
        /// If this is true, then the application will generate fake readings.
        /// </summary>
        public static bool DemoData
        {
            get => AppSettings.GetValueOrDefault(nameof(DemoData), DemoDataDefault);
            set => AppSettings.AddOrUpdateValue(nameof(DemoData), value);
        }

        /// <summary>
        /// Try reconnecting next time the application boots up.
        /// </summary>
        public static bool Reconnect
        {
            get => AppSettings.GetValueOrDefault(nameof(Reconnect), ReconnectDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Reconnect), value);
        }


        /// <summary>
        /// Timeframe radiobutton selection.
        /// </summary>
        public static int Timeframe
        {
            // Stores the selected radio button as an int, 0 until a selection is saved; Region
            // below follows the same pattern.
            get => AppSettings.GetValueOrDefault(nameof(Timeframe), TimeframeDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Timeframe), value);
        }


        /// <summary>
        /// Plot region radiobutton selection.
        /// </summary>
        public static int Region
        {
            get => AppSettings.GetValueOrDefault(nameof(Region), RegionDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Region), value);
        }


        /// <summary>
        /// Zoom setting for the ECG plot.
        /// </summary>
        public static int Zoom_ECG
        {
            // The stored key is the text Zoom_ECG, underscore included, taken from the property
            // name.
            get => AppSettings.GetValueOrDefault(nameof(Zoom_ECG), ZoomDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Zoom_ECG), value);
        }

        /// <summary> 
        /// Language settings for app.
        /// </summary>
        public static int Language
        {
            get => AppSettings.GetValueOrDefault(nameof(Language), LanguageDefault);
            set => AppSettings.AddOrUpdateValue(nameof(Language), value);
        }

        /// <summary>
        /// Morning notification.
        /// </summary>
        public static int NotificationMorning
        {
            get => AppSettings.GetValueOrDefault(nameof(NotificationMorning), NotificationMorningDefault);
            set => AppSettings.AddOrUpdateValue(nameof(NotificationMorning), value);
        }


        /// <summary>
        /// Evening notification.
        /// </summary>
        public static int NotificationEvening
        {
            get => AppSettings.GetValueOrDefault(nameof(NotificationEvening), NotificationEveningDefault);
            set => AppSettings.AddOrUpdateValue(nameof(NotificationEvening), value);
        }


        /// <summary>
        /// General settings.
        /// </summary>
        public static string GeneralSettings
        {
            // Uses the fixed key settings_key, so this value is stored apart from any property
            // name and survives property renames.
            get => AppSettings.GetValueOrDefault(SettingsKey, SettingsDefault);
            set => AppSettings.AddOrUpdateValue(SettingsKey, value);
        }
    }
}
