using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using static CalriNia.Globals;

namespace CalriNia
{
    /// <summary>
    /// Holds live ECG/pulse samples, the rolling health-parameter history and the smoothed readings
    /// shown in the GUI; property setters raise PropertyChanged for bindings.
    /// </summary>
    public class DataStorage : INotifyPropertyChanged 
    {
        #region Constants
        private const int BUFFER_SIZE = 480;
        /// <summary>
        /// Number of most recent buffered readings averaged before a high systolic or low diastolic
        /// value is accepted.
        /// </summary>
        private const int MEAN_AMOUNT = 3;      // for averaging the last set of systolic/diastolic values before displaying            
        /// <summary>
        /// Systolic readings at or above this are accepted only when the recent average is also at
        /// or above it.
        /// </summary>
        private const int SYS_LIMIT = 150;
        /// <summary>
        /// Diastolic readings at or below this are accepted only when the recent average is also at
        /// or below it.
        /// </summary>
        private const int DIA_LIMIT = 50;
        /// <summary>
        /// Seconds between timer ticks that push the current SBP/DBP to the GUI.
        /// </summary>
        const int HEALTH_PARAM_DELAY = 5;
        /// <summary>
        /// Starting values of CumulativeVT, CumulativeSDNN and CumulativePWV, restored by Reset.
        /// </summary>
        private const float CumulativeVT_default = 100f;
        private const float CumulativeSDNN_default = 100f;
        private const float CumulativePWV_default = 300f;
        #endregion

        #region Properties    
        /* Shared buffers for ECG & pulse graphs */
        public List<ushort> EcgBuffer { get; set; }
        public List<ushort> PulseBuffer { get; set; }
        public List<HealthParams_t> HealthParamsBuffer { get; set; }
        
        /* Device readings */
        private int currentSBP = 0;
        public int CurrentSBP
        {
            get{ return currentSBP; }
            // No equality check here, so every assignment raises PropertyChanged;
            // UpdateHealthparams relies on that to refresh the display.
            private set
            {
                currentSBP = value;
                OnPropertyChanged();
            }
        }

        private int currentDBP = 0;
        public int CurrentDBP
        {
            get { return currentDBP; }
            private set
            { 
                currentDBP = value;
                OnPropertyChanged();
            }
        }

        private int currentHR = 0;
        public int CurrentHR
        {
            get { return currentHR; }
            private set
            {
                // Unlike SBP/DBP, an unchanged heart rate raises no notification.
                if (currentHR == value)
                    return;
                currentHR = value;
                OnPropertyChanged();
            }
        }

        private User currentUser = null;
        public User CurrentUser
        {
            get { return currentUser; }
            set
            {            
                if (currentUser == value)
                    return;
                currentUser = value;

                // Keeps the displayed calibration date in step with the selected user; null clears
                // it.
                if (currentUser == null)
                    CurrentCalibrationDate = null;
                else
                    CurrentCalibrationDate = currentUser.CalibrationDate.ToString();

                OnPropertyChanged();
            }
        }


        private string currentCalibrationDate = null;
        public string CurrentCalibrationDate
        {
            get { return currentCalibrationDate; }
            private set
            {
                if (currentCalibrationDate == value)
                    return;
                currentCalibrationDate = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Exponentially smoothed values; the start values seed the filter until enough readings
        /// arrive.
        /// </summary>
        public float CumulativeVT { private set; get; } = CumulativeVT_default;
        public float CumulativeSDNN { private set; get; } = CumulativeSDNN_default;
        public float CumulativePWV { private set; get; } = CumulativePWV_default;
        #endregion

        private Database database;
        /// <summary>
        /// Database for local storage.
        /// </summary>
        public Database Database
        {
            get
            {
                // Created lazily on first access so the file path is resolved only when storage is
                // actually used.
                if (database == null)
                    database = new Database(DependencyService.Get<IFileHelper>().GetLocalFilePath("data.db3"));
                return database;
            }
        }

        #region Constructors
        public DataStorage()
        {
            // Returning true from the callback keeps the timer repeating for the life of the app.
            Device.StartTimer(TimeSpan.FromSeconds(HEALTH_PARAM_DELAY), UpdateHealthparams);

            this.EcgBuffer = new List<ushort>();
            this.PulseBuffer = new List<ushort>();
            this.HealthParamsBuffer = new List<HealthParams_t>();

            App.BleCom.EcgPulseUpdated += this.EcgPulseUpdated;
            App.BleCom.HealthParamsUpdated += this.HealthParamsUpdated;

            CurrentUser = null;
            // Runs without awaiting, so CurrentUser may still be null when the first device events
            // arrive.
            Task.Run(async () => { await Init(); });
        }

        /// <summary>
        /// Used by tests: starts no timer, subscribes to no device events and loads no user.
        /// </summary>
        public DataStorage(bool test)
        {
            this.EcgBuffer = new List<ushort>();
            this.PulseBuffer = new List<ushort>();
            this.HealthParamsBuffer = new List<HealthParams_t>();
        }
        #endregion

        /// <summary>
        /// Updates the GUI healthparams.
        /// </summary>
        /// <returns></returns>
        private bool UpdateHealthparams()
        {
            // UpdateSBP/UpdateDBP write the backing fields without notifying; reassigning through
            // the setters raises PropertyChanged so bindings refresh.
            CurrentSBP = currentSBP;
            CurrentDBP = currentDBP;
            return true;
        }

        /// <summary>
        /// Initialization for loading the users.
        /// </summary>
        /// <returns></returns>
        async Task Init()
        {
            // UserDefault (-1) means no user has been stored, so nothing is loaded.
            if (Settings.LastUser != Settings.UserDefault)
            {
                await LoadUser();
                // Do not wait for measurements, can load russian roulette-style
                Task.Run(() => { return LoadMeasurements(); });
            }
        }

        /// <summary>
        /// Loads the current user's data from the database.
        /// </summary>
        /// <returns></returns>
        private async Task LoadUser()
        {
            this.CurrentUser = await Database.GetUserAsync(Settings.LastUser);
        }
        
        /// <summary>
        /// Loads the current user's measurements from the database.
        /// </summary>
        /// <returns></returns>
        public async Task LoadMeasurements()
        {
            if (CurrentUser != null)
            {
                // Measurements load in the background; any added by HealthParamsUpdated before
                // this finishes are replaced by the loaded list.
                CurrentUser.Measurements = await Database.GetMeasurementsAsync(Settings.LastUser);

                if (CurrentUser.Measurements == null)
                    CurrentUser.Measurements = new List<Measurement>();
            }
        }
        
        /// <summary>
        /// Loads the user interface settings from the database.
        /// </summary>
        public Task LoadUISettings()
        {
            return Task.Run(async () => { App.uisettings = await Database.GetUISettingsAsync(0) ?? App.uisettings; });
        }

        #region Event Handlers
        /// <summary>
        /// Handle the ECG/pulse updates from the device.
        /// </summary>
        private void EcgPulseUpdated(object sender, EcgPulseUpdatedEventArgs e)
        {
            // Each device packet carries four ECG and four pulse samples; these buffers are not
            // trimmed here.
            this.EcgBuffer.Add(e.ecg1);
            this.EcgBuffer.Add(e.ecg2);
            this.EcgBuffer.Add(e.ecg3);
            this.EcgBuffer.Add(e.ecg4);

            this.PulseBuffer.Add(e.pulse1);
            this.PulseBuffer.Add(e.pulse2);
            this.PulseBuffer.Add(e.pulse3);
            this.PulseBuffer.Add(e.pulse4);
        }

        /// <summary>
        /// Handle the Healthparams updates from the device.
        /// </summary>
        private void HealthParamsUpdated(object sender, HealthParamsUpdatedEventArgs e)
        {
            // Added before UpdateSBP/UpdateDBP run, so their average of the last three entries
            // includes this reading.
            this.HealthParamsBuffer.Add(e.healthParams);

            // Keeps at most 480 entries, dropping the oldest first.
            while (HealthParamsBuffer.Count > BUFFER_SIZE)
                HealthParamsBuffer.RemoveAt(0);                                       

            // Log healthparams
            if (CurrentUser != null)
            {
                // The raw, unclamped reading is stored, not the limited values shown in the GUI.
                Measurement M = new Measurement(CurrentUser.ID, e.healthParams, DateTime.Now);

                if (Settings.Logging)
                {
                    // Save to database
                    Database.SaveMeasurementAsync(M);
                }
                
                // Keep temporarily
                if (CurrentUser.Measurements == null)
                    CurrentUser.Measurements = new List<Measurement>();

                CurrentUser.Measurements.Add(M);
            }

            // Update SBP, DBP and HR
            if (e.healthParams.sbp != 0)
                UpdateSBP(e.healthParams.sbp);

            // A zero field means no value in this packet, so the previous reading stays.
            if (e.healthParams.dbp != 0)
                UpdateDBP(e.healthParams.dbp);

            if (e.healthParams.hr != 0)
                CurrentHR = LimitValue(e.healthParams.hr, HR_MIN, HR_MAX);

            // Update accumulators
            var vt = LimitValue(e.healthParams.vagalTone, VT_MIN, VT_MAX);
            // Out-of-range values are clamped before smoothing so a single spike cannot pull the
            // filter outside its bounds.
            var sdnn = LimitValue(e.healthParams.sdnn, SDNN_MIN, SDNN_MAX);
            var pwv = LimitValue(e.healthParams.pulseWavVel, PWV_MIN, PWV_MAX);

            CumulativeVT = Accumulate(CumulativeVT, vt);
            CumulativeSDNN = Accumulate(CumulativeSDNN, sdnn);
            CumulativePWV = Accumulate(CumulativePWV, pwv);
        }

        /// <summary>
        /// Update SBP value. Range is 70 <= SBP <= 250. Reject current reading if
        /// readings appear to be bouncing between good and bad values.
        /// </summary>
        /// <param name="sbp"></param>
        private void UpdateSBP(int sbp)
        {
            // Clamped to 70..250 first. Example: readings 160, 155, 152 average 155, so a new 160
            // is accepted; with average 120 it is dropped and the old value stays.
            sbp = LimitValue(sbp, SYS_MIN, SYS_MAX);
            int avg = 0;
            if(HealthParamsBuffer.Count >= MEAN_AMOUNT)
            {
                for (int i = 1; i <= MEAN_AMOUNT; i++){
                    avg += HealthParamsBuffer[HealthParamsBuffer.Count - i].sbp;
                }
                avg /= MEAN_AMOUNT;
            }
            
            // With fewer than three buffered readings avg stays 0, so no reading of 150 or more is
            // accepted yet.
            if (sbp >= SYS_LIMIT && avg >= SYS_LIMIT)
            {
                currentSBP = sbp;
            }

            if (sbp < SYS_LIMIT)
            {
                currentSBP = sbp;
            }
        }

        /// <summary>
        /// Update DBP value. Range is 30 <= DBP <= 150. Reject current reading if
        /// readings appear to be bouncing between good and bad values.
        /// </summary>
        /// <param name="dbp"></param>
        private void UpdateDBP(int dbp)
        {
            // Clamped to 30..150. Example: readings 45, 48, 40 average 44, so a new 45 is
            // accepted; with average 70 it is dropped.
            dbp = LimitValue(dbp, DIA_MIN, DIA_MAX);
            int avg = 0;
            if (HealthParamsBuffer.Count >= MEAN_AMOUNT)
            {
                for (int i = 1; i <= MEAN_AMOUNT; i++)
                {
                    avg += HealthParamsBuffer[HealthParamsBuffer.Count - i].dbp;
                }
                avg /= MEAN_AMOUNT;
            }

            // With fewer than three buffered readings avg stays 0, which is at or below 50, so low
            // readings pass at once.
            if (dbp <= DIA_LIMIT && avg <= DIA_LIMIT)
            {
                currentDBP = dbp;
            }

            if (dbp > DIA_LIMIT)
            {
                currentDBP = dbp;
            }
        }

        /// <summary>
        /// Clamps a value between range.
        /// </summary>
        /// <param name="val">Value before range limit.</param>
        /// <param name="min">Minimum value.</param>
        /// <param name="max">Maximum value.</param>
        /// <returns>Value with range limitation.</returns>
        private int LimitValue(int val, int min, int max)
        {
            // Assumes min <= max; otherwise max wins.
            val = (val < min) ? min : val;
            val = (val > max) ? max : val;

            return val;
        }

        /// <summary>
        /// First order low-pass filter (exponential smoothing) for smoothening out noise in HealthParams.
        /// </summary>
        /// <param name="cumulative">Previous filtered values.</param>
        /// <param name="val">Current unfiltered values.</param>
        /// <returns></returns>
        private float Accumulate(float cumulative, int val)
        {
            // Example: previous 100, new 150 gives 0.2*150 + 0.8*100 = 110.
            return 0.2f * val + 0.8f * cumulative;
        }

#endregion

        #region Dispose
        /// <summary>
        /// Resets all HealthParams and buffer to default values.
        /// </summary>
        public void Reset()
        {
            CumulativeVT = CumulativeVT_default;
            CumulativeSDNN = CumulativeSDNN_default;
            CumulativePWV = CumulativePWV_default;

            // Zero is also the value meaning "no reading" in incoming packets.
            CurrentSBP = 0;
            CurrentDBP = 0;
            CurrentHR = 0;

            // HealthParamsBuffer is not cleared, so the next SBP/DBP averages still use readings
            // from before the reset.
            EcgBuffer.Clear();
            PulseBuffer.Clear();
        }
        #endregion
        
        #region NotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
#endregion
    }
}
