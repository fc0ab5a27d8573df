/*
 * Exposes the app settings to the settings page. Each bound property reads and writes its Settings
 * value directly and raises PropertyChanged only on a real change, so the view model holds no copy
 * of those values. The two notification times are stored as whole minutes after midnight and shown
 * as a TimeSpan. ExportCommand runs ExportData, which keeps IsExporting true while it checks the
 * storage permission. It then reads every measurement and user from the database, writes them to a
 * CSV file and reports the outcome in a toast.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Xamarin.Forms;


namespace CalriNia
{
    class SettingsPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Reads and writes Settings.Logging with no backing field; the other setting properties
        /// below follow the same pattern.
        /// </summary>
        public bool Logging
        {
            get
            {
                return Settings.Logging;
            }

            set
            {
                if (Settings.Logging == value)
                    return;
                Settings.Logging = value;
                OnPropertyChanged();
            }
        }


        public bool RealTime
        {
            get
            {
                return Settings.RealTime;
            }

            set
            {
                if (Settings.RealTime == value)
                    return;
                Settings.RealTime = value;
                OnPropertyChanged();
            }
        }

        public bool DemoData
        {
            get
            {
                return Settings.DemoData;
            }

            set
            {
                if (Settings.DemoData == value)
                    return;
                Settings.DemoData = value;
                OnPropertyChanged();
            }
        }

        public bool Reconnect
        {
            get
            {
                return Settings.Reconnect;
            }

            set
            {
                if (Settings.Reconnect == value)
                    return;
                Settings.Reconnect = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The six TimeframeList entries are indexed 0 to 5, the same numbers as Axes from Min to
        /// Mon.
        /// </summary>
        public int Timeframe
        {
            get
            {
                return Settings.Timeframe;
            }

            set
            {
                if (Settings.Timeframe == value)
                    return;
                Settings.Timeframe = value;
                OnPropertyChanged();
            }
        }

        public int Region
        {
            get
            {
                return Settings.Region;
            }

            set
            {
                if (Settings.Region == value)
                    return;
                Settings.Region = value;
                OnPropertyChanged();
            }
        }

        public int Zoom_ECG
        {
            get
            {
                return Settings.Zoom_ECG;
            }

            set
            {
                if (Settings.Zoom_ECG == value)
                    return;
                Settings.Zoom_ECG = value;
                OnPropertyChanged();
            }
        }
        public int Language
        {
            get
            {
                return Settings.Language;
            }

            set
            {
                if (Settings.Language == value)
                    return;
                Settings.Language = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan NotificationMorning
        {
            get
            {
                // The Clock View needs a TimeSpan
                // Internally it is saved as int, which is the amount of minutes from 0:00
                // Therefore the NotifTime needs to be calculated from TotalMinutes
                // And then converted back to int for the settings to save it
                return TimeSpan.FromMinutes(Settings.NotificationMorning);
            }

            set
            {
                // The comparison is done as a double. A TimeSpan of 7:30 gives 450.0, which equals
                // a stored 450, so nothing is written and no event is raised.
                if (Settings.NotificationMorning == value.TotalMinutes)
                    return;
                // The cast drops seconds: 7:30:45 has a TotalMinutes of 450.75 and is stored as
                // 450. Because 450.75 differs from 450, that set still writes and raises the
                // event.
                Settings.NotificationMorning = (int)value.TotalMinutes;
                OnPropertyChanged();
            }
        }

        public TimeSpan NotificationEvening
        {
            get
            {
                return TimeSpan.FromMinutes(Settings.NotificationEvening);
            }

            set
            {
                // Follows the same minute rules as NotificationMorning, including dropping
                // seconds.
                if (Settings.NotificationEvening == value.TotalMinutes)
                    return;
                Settings.NotificationEvening = (int)value.TotalMinutes;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The lists are filled from AppResources when the view model is constructed. A later
        /// language change only shows in these strings once a new view model is built.
        /// </summary>
        public List<string> TimeframeList { get; set; } = new List<string>
        {
            AppResources.Time_Minute, AppResources.Time_10Minutes, AppResources.Time_Hour,
            AppResources.Time_Day, AppResources.Time_Week, AppResources.Time_Month
        };

        public List<string> RegionList { get; set; } = new List<string>
        {
            AppResources.Region_Europe, AppResources.Region_Africa, AppResources.Region_Asia,
            AppResources.Region_Australia, AppResources.Region_NorthAmerica, AppResources.Region_SouthAmerica
        };

        /// <summary>
        /// Three zoom entries; the language list below has two.
        /// </summary>
        public List<string> ZoomList { get; set; } = new List<string>
        {
            AppResources.Zoom_1x, AppResources.Zoom_2x, AppResources.Zoom_3x
        };
        public List<string> LanguageList { get; set; } = new List<string>
        {
             AppResources.Setting_Language_English, AppResources.Setting_Language_German
        };

        public INavigation Navigation { get; set; }

        public ICommand ExportCommand { get; set; }

        /// <summary>
        /// Only ExportData sets this, through the private setter.
        /// </summary>
        public bool IsExporting
        {
            get
            {
                return isExporting;
            }

            private set
            {
                if (isExporting == value)
                    return;
                isExporting = value;
                OnPropertyChanged();
            }
        }

        private bool isExporting;

        public SettingsPageViewModel()
        {
            // The command does not await the export for its caller and has no CanExecute, so
            // IsExporting is the only busy state the page can bind to.
            ExportCommand = new Command(async () => await ExportData());
        }

        private async Task ExportData()
        {
            // Set before the try block, so the busy state is already shown while the permission is
            // being asked for.
            IsExporting = true;
            
            try
            {
                // If the permission is refused, nothing is read or written and no toast appears.
                if(await App.Permissions.CheckStoragePermission())
                {

                    // Both tables are read in full before the CSV is written.
                    List<Measurement> measurements = await App.DataStorage.Database.GetMeasurementsAsync();
                    List<User> users = await App.DataStorage.Database.GetUsersAsync();

                    // False when the file could not be written.
                    if (App.FileIO.WriteMeasurementsToCSV(users, measurements))
                        UserDialogs.Instance.Toast(AppResources.CSV_Success);
                    else
                        UserDialogs.Instance.Toast(AppResources.Dialog_Error);
                }
            }
            catch (Exception)
            {
                // A failed read of the database or of the documents folder ends the export too.
                UserDialogs.Instance.Toast(AppResources.Dialog_Error);
            }

            // Placed after the try/catch, so it is reset after a success, a failure or a refused
            // permission.
            IsExporting = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
