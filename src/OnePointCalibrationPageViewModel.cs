/*
 * Walks the user through a one-point blood pressure calibration driven by a single button. Each
 * ContinueCommand call advances step and updates Infotext and Buttontext. Step 1 activates the
 * calibrated BP model on App.BleCom. Step 3 takes the median BP from the health-parameter buffer
 * and sets IsFinished. Step 4, the finish press, runs Calibrate in the background. Calibrate
 * validates the measured values and the entered SBP/DBP. If both pass, it adds the difference
 * between them to the current user's offsets, sets the gains to 1, marks the user calibrated,
 * saves and sends the user, and replaces the main page; otherwise it switches back to the
 * uncalibrated model and lists every validation error.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;

using Acr.UserDialogs;

using Plugin.BLE.Abstractions.Contracts;

using SkiaSharp.Views.Forms;

using Xamarin.Forms;

using FluentValidation;
using FluentValidation.Results;

namespace CalriNia
{
    class OnePointCalibrationPageViewModel : INotifyPropertyChanged
    {
        public SignalPainter SignalPainter;

        public ICommand ContinueCommand { get; set; }

        public ICommand PaintEcgCommand { get; set; }
        public ICommand PaintPulseCommand { get; set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// Counts button presses, starting at 0. Case 4 steps it back to 3. After the first finish
        /// press, every later press reaches case 4 again and starts another Calibrate.
        /// </summary>
        private int step = 0;


        /// <summary>
        /// Set in case 3 and read by Calibrate. Calibrate is only started from case 4, which is
        /// reached only after case 3.
        /// </summary>
        private BloodPressure MeasuredBP;

        public string Infotext
        {
            get
            {
                return infotext;
            }

            set
            {
                if (infotext == value)
                    return;
                infotext = value;
                OnPropertyChanged();
            }
        }

        public string Buttontext
        {
            get
            {
                return buttontext;
            }

            set
            {
                if (buttontext == value)
                    return;
                buttontext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to true at step 3 and not set back anywhere in this class.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return isFinished;
            }

            set
            {
                if (isFinished == value)
                    return;
                isFinished = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the entered systolic value; it stays 0 until the page sets it.
        /// </summary>
        public int SBP
        {
            get
            {
                return sbp;
            }

            set
            {
                if (sbp == value)
                    return;
                sbp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound to the entered diastolic value; it stays 0 until the page sets it.
        /// </summary>
        public int DBP
        {
            get
            {
                return dbp;
            }

            set
            {
                if (dbp == value)
                    return;
                dbp = value;
                OnPropertyChanged();
            }
        }

        private string infotext;
        private string buttontext;

        private bool isFinished;

        private int sbp;
        private int dbp;

        public OnePointCalibrationPageViewModel(INavigation navigation)
        {
            Navigation = navigation;
            SignalPainter = new SignalPainter();

            // The page opens on the step 1 text, before any press; the first press then shows step
            // 2's text.
            Infotext = AppResources.Calibration_1P_Step1;
            Buttontext = AppResources.Calibration_Next;

            ContinueCommand = new Command(CalibrationGuide);
            PaintEcgCommand = new Command<SKPaintSurfaceEventArgs>(PaintEcg);
            PaintPulseCommand = new Command<SKPaintSurfaceEventArgs>(PaintPulse);
        }

        void PaintEcg(SKPaintSurfaceEventArgs e)
        {
            SignalPainter.OnPainting_ECG(e);
        }

        void PaintPulse(SKPaintSurfaceEventArgs e)
        {
            SignalPainter.OnPainting_Pulse(e);
        }

        private void CalibrationGuide(object obj)
        {
            // Incrementing before the switch makes the first press run case 1.
            step++;

            switch (step)
            {
                case 1:
                    // Force Model Mode to Calibrated for Data exchange between smartphone and sensor
                    App.BleCom.ActivateCalibratedBPModel(App.DataStorage.CurrentUser);
                    Infotext = AppResources.Calibration_1P_Step2;
                    Buttontext = AppResources.Calibration_Start;
                    break;
                case 2:
                    Infotext = AppResources.Calibration_1P_Step3;
                    Buttontext = AppResources.Calibration_Stop;
                    break;
                case 3:
                    Infotext = AppResources.Calibration_1P_Step4;
                    Buttontext = AppResources.Calibration_Finish;
                    // The median is read when the stop-labelled button is pressed, using
                    // Globals.MEDIAN_SECONDS on the buffered health parameters.
                    MeasuredBP = App.Calc.GetMedianBP(App.DataStorage.HealthParamsBuffer, Globals.MEDIAN_SECONDS);

                    IsFinished = true;

                    break;
                case 4:
                    // Task.Run to not block the UI
                    Task.Run(() => Calibrate());
                    // Keeps step at 3, so the finish button stays active, for example so the user
                    // can correct the entered values after a failed validation.
                    step--;
                    break;
                default:
                    break;
            }
        }

        private async Task Calibrate()
        {
            // Built from the bound SBP and DBP values as they are at the moment Calibrate runs.
            BloodPressure enteredBP = new BloodPressure(SBP, DBP);

            BPValidator measuredValidator = new BPValidator();
            BPValidator enteredValidator = new BPValidator();

            // The measured and the entered values are checked separately, so the error text can
            // list the failures of each under its own heading.
            ValidationResult mResult = measuredValidator.Validate(MeasuredBP);
            ValidationResult eResult = enteredValidator.Validate(enteredBP);

            if (mResult.IsValid && eResult.IsValid)
            {
                //SetNewOffsetAndGain
                App.DataStorage.CurrentUser.EnteredBP = enteredBP;
                App.DataStorage.CurrentUser.MeasuredBP = MeasuredBP;

                // Example: entered 120/80 and measured 130/85 give offsets of -10 and -5. Because
                // of the +=, a stored systolic offset of 3 becomes -7.
                int offsetSys = enteredBP.Systolic - MeasuredBP.Systolic;
                int offsetDia = enteredBP.Diastolic - MeasuredBP.Diastolic;

                App.DataStorage.CurrentUser.OffsetSys += offsetSys;
                App.DataStorage.CurrentUser.OffsetDia += offsetDia;

                // The gains are set back to 1f on every successful one-point calibration.
                App.DataStorage.CurrentUser.GainSys = 1f;
                App.DataStorage.CurrentUser.GainDia = 1f;

                App.DataStorage.CurrentUser.IsCalibrated = true;
                App.DataStorage.CurrentUser.CalibrationDate = DateTime.Now;

                // The save is awaited, so the user is stored before it is sent to the device and
                // before the main page is replaced.
                await App.DataStorage.Database.SaveUserAsync(App.DataStorage.CurrentUser);

                App.BleCom.SendUserData(App.DataStorage.CurrentUser);
                UserDialogs.Instance.Toast("Calibration Successfull");

                // Posted to the UI thread because Calibrate runs from Task.Run.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Application.Current.MainPage = new MainPage();
                });
            }
            else
            {
                // Undoes the switch made in step 1; the user's offsets and gains are left as they
                // were.
                App.BleCom.ActivateUncalibratedBPModel(App.DataStorage.CurrentUser);

                StringBuilder sb = new StringBuilder();
                // Builds the message in this order: measured values, their errors, a blank line,
                // then the entered values and their errors.
                sb.AppendLine(AppResources.Calibration_MeasuredBP + MeasuredBP.Systolic + " / " + MeasuredBP.Diastolic);

                foreach (ValidationFailure failure in mResult.Errors)
                    sb.AppendLine(failure.ErrorMessage);

                sb.AppendLine();
                sb.AppendLine(AppResources.Calibration_EnteredBP + enteredBP.Systolic + " / " + enteredBP.Diastolic);

                foreach (ValidationFailure failure in eResult.Errors)
                    sb.AppendLine(failure.ErrorMessage);

                await UserDialogs.Instance.AlertAsync(sb.ToString(), AppResources.Dialog_Error, AppResources.Dialog_OK);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName]string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
