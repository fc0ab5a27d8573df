using System;
using System.Globalization;
using Plugin.LocalNotifications;
using Xamarin.Forms;

namespace CalriNia
{
    /// <summary>
    /// The application: holds the shared services and starts with the splash page.
    /// </summary>
    public class App : Application
    {
        #region Shared
        public static BleCom BleCom { get; private set; }
        public static DataStorage DataStorage { get; private set; }
        public static Calc Calc { get; private set; }
        public static Permissions Permissions { get; private set; }
        public static FileIO FileIO { get; private set; }
        public static UISettings uisettings { get; set; }

        public static double ScreenWidth { get; set; }
        public static double ScreenHeight { get; set; }

        /// <summary>The measurement page reconnects to the last module once per start.</summary>
        public static bool TryReconnect { get; set; }
        /// <summary>True once start-up is done.</summary>
        public static bool Initialized { get; set; }
        /// <summary>The stored record of the previous login says it succeeded.</summary>
        public static bool LoginSuccess { get { return uisettings.LoginSuccess; } }
        #endregion

        private const int NOTIFICATION_MORNING_ID = 1;
        private const int NOTIFICATION_EVENING_ID = 2;

        public App()
        {
            AppResources.Culture = new CultureInfo(Settings.Language == 1 ? "de" : "en");

            // DataStorage subscribes to BleCom in its constructor.
            BleCom = new BleCom();
            DataStorage = new DataStorage();
            Calc = new Calc();
            Permissions = new Permissions();
            FileIO = new FileIO();
            uisettings = new UISettings();
            TryReconnect = true;
            Initialized = false;

            MainPage = new NavigationPage(new SplashPage());
        }

        protected override async void OnStart()
        {
            // The splash page reads the previous login when its animation ends.
            await DataStorage.LoadUISettings();
            // BLE scanning needs Bluetooth, location and the location permission on a phone.
            await Permissions.ShowBluetoothSetting();
            await Permissions.ShowLocationSetting();
            await Permissions.CheckLocationPermission();
            ScheduleNotifications();
            Initialized = true;
        }

        /// <summary>
        /// Puts up a new main page, so its menu header and measurement page show the current state.
        /// </summary>
        public static void UpdateMainPage()
        {
            Current.MainPage = new MainPage();
        }

        /// <summary>
        /// Schedules the daily reminders at the next morning and evening times of the settings.
        /// </summary>
        public static void ScheduleNotifications()
        {
            ScheduleNotification(NOTIFICATION_MORNING_ID, Settings.NotificationMorning);
            ScheduleNotification(NOTIFICATION_EVENING_ID, Settings.NotificationEvening);
        }

        private static void ScheduleNotification(int id, int minutes)
        {
            DateTime time = DateTime.Today.AddMinutes(minutes);
            if (time <= DateTime.Now)
                time = time.AddDays(1);
            CrossLocalNotifications.Current.Show(AppResources.Notification_Title, AppResources.Notification_Text, id, time);
        }
    }
}
