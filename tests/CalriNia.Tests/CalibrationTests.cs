/*
 * Drives the app's calibration guide on the shared simulated phone and checks what reaches the
 * user record, the database and module 1. The "Phone" collection makes these tests run one at a
 * time against the same app, so each test returns to a plain screen and leaves a connected module
 * behind. Gain and Offset read module 1's last user data at the byte offsets where the simulated
 * module looks for gains (10, 14) and offsets (6, 8).
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CalriNia.Tests
{
    [Collection("Phone")]
    public class CalibrationTests
    {
        private readonly PhoneFixture phone;

        public CalibrationTests(PhoneFixture phone) { this.phone = phone; }

        /// <summary>
        /// A gain of 0 at these offsets makes the simulated module report its uncorrected model
        /// values.
        /// </summary>
        private static float Gain(int offset) { return BitConverter.ToSingle(Phone.Module(1).UserData, offset); }
        private static short Offset(int offset) { return BitConverter.ToInt16(Phone.Module(1).UserData, offset); }

        /// <summary>Runs the guide up to the entry of the reference pressure and finishes with it.</summary>
        private string Calibrate(int sbp, int dbp, Action afterNext = null)
        {
            // afterNext runs after Next, before the measurement, so a test can check what Next
            // sent before the reference pressure is entered.
            phone.Run("menu Calibration", "tap Calibrate", "tap Next");
            afterNext?.Invoke();
            phone.Run("tap Start", "wait 1", "tap Stop").Shows("Step 4: Enter the pressure");
            return phone.Run("enter entSBP " + sbp, "enter entDBP " + dbp, "tap Finish", "wait 0.5");
        }

        [Fact]
        public void CalibrationNeedsAUserAndAModule()
        {
            // With no current user the guide must refuse to start; "ok" then closes the error so
            // later tests start without a dialog.
            phone.OnMain(() => App.DataStorage.CurrentUser = null);
            phone.Run("menu Calibration", "tap Calibrate").Shows("dialog: Error: Choose a user and connect a module first. [OK]");
            phone.Run("ok");
        }

        [Fact]
        public async Task OnePointCalibrationCorrectsTheModulesLaterReadings()
        {
            var ida = new User { Username = "Ida", Age = 55 };
            await App.DataStorage.Database.SaveUserAsync(ida);
            // The profile is sent first and a pressure awaited, so the guide starts from a module
            // that already streams results.
            phone.Connect(1);
            phone.OnMain(() => { App.DataStorage.CurrentUser = ida; App.BleCom.SendUserData(ida); return true; });
            phone.WaitForPressure();

            string done = Calibrate(135, 88, () =>
            {
                // Next sends the calibrated model without correction.
                phone.WaitFor(() => Gain(10) == 1 && Offset(6) == 0);
            });
            done.Shows("Toast: Calibration Successfull");
            done.Shows("== Measurement");
            var measured = ida.MeasuredBP;
            // The offset is the reference minus the measured value: a measured systolic of 122
            // gives an OffsetSys of 135 - 122 = 13, with the gain left at 1.
            Assert.Equal((135 - measured.Systolic, 88 - measured.Diastolic, 1f, true), (ida.OffsetSys, ida.OffsetDia, ida.GainSys, ida.IsCalibrated));
            Assert.Equal(DateTime.Today, (await App.DataStorage.Database.GetUserAsync(ida.ID)).CalibrationDate.Date);
            phone.WaitFor(() => Offset(6) == ida.OffsetSys && Offset(8) == ida.OffsetDia);

            // Later readings come out near the reference.
            int count = phone.OnMain(() => App.DataStorage.HealthParamsBuffer.Count);
            // Each beat brings one health record, so four new ones need about four beats; the 8 s
            // limit leaves room for that.
            phone.WaitFor(() => App.DataStorage.HealthParamsBuffer.Count >= count + 4, 8);
            double mean = phone.OnMain(() => App.DataStorage.HealthParamsBuffer.Skip(count).Average(h => h.sbp));
            // After calibration the module adds the offset to its model of about 120, so the mean
            // lands near 135; ±8 allows for the model's noise.
            Assert.InRange(mean, 135 - 8, 135 + 8);

            // A second calibration starts again from the uncorrected model.
            Calibrate(128, 84, () => Assert.Equal((0, 0), (ida.OffsetSys, ida.OffsetDia))).Shows("Toast: Calibration Successfull");
            Assert.Equal(128 - ida.MeasuredBP.Systolic, ida.OffsetSys);

            // An invalid reference falls back to the uncalibrated model and says why.
            string error = Calibrate(300, 50);
            error.Shows("dialog: Error: Measured pressure: ");
            error.Shows("Entered pressure: 300 / 50\nSystolic pressure must lie between 70 - 250");
            // Gains of 0 make the module fall back to its uncalibrated model; "ok" closes the
            // error and the measurement page is opened for the next test.
            phone.WaitFor(() => Gain(10) == 0 && Gain(14) == 0);
            phone.Run("ok", "menu Measurement");
        }
    }
}
