/*
 * Defines the plain data types exchanged with NautilusCom_t and BleCom: health parameters, user
 * data, battery values, battery state and battery parameters, device status, an error record, and
 * the EventArgs types that carry them through events. None of them holds logic beyond property
 * storage and ToString. Each ToString builds a readable multi-line block of "label (unit): value"
 * lines joined by "\n". BleCom consumes Status_t, BatteryState_t, NautilusComError_t and the
 * EventArgs, and builds UserData_t values through User.ToUserData_t.
 */
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.Permissions.Abstractions;
using System;
using Xamarin.Forms;

namespace CalriNia
{
    /* =================================================== */
    /* == Nautilus-COM library without platform includes == */
    /* ==    communication and calculation library      == */
    /* = all functions & data sets for PC/tablet software = */
    /* =================================================== */
    public class HealthParams_t
    {
        /* 20f000 blood pressure, systolic                    12  1 mmHg     */
        public byte sbp { get; set; }

        /* 20f001 blood pressure, diastolic                   12  1 mmHg     */
        public byte dbp { get; set; }

        /* 20f002 heart rate                                  8   1 bpm      */
        public byte hr { get; set; }

        /* 20f003 (old) relative pulse wave arrival                           */
        /////////2.6ms resolution over complete heart cycle..  0-1    -        */
        public ushort pwa { get; set; }

        /* 20f004 rTime                                       32  1 ms       */
        public uint rTime { get; set; }

        /* 20f008 vagal tone                                  0-100 1 %      */
        public ushort vagalTone { get; set; }

        /* 20f00C SDNN                                        0-100 1 %      */
        public ushort sdnn { get; set; }

        /* 20f010 arterial elasticity                         0-100 1 %      */
        public ushort artElast { get; set; }

        /* 20f014 (new) pulse wave velocity                   0-5000 100 cm/s*/
        public ushort pulseWavVel { get; set; }


        /// <summary>
        /// Unlike most other ToString methods here, the text does not begin with a newline; values
        /// are printed raw, without scaling by the units noted on the fields.
        /// </summary>
        public override string ToString()
        {
            return
                    "blood pressure, systolic (mmHg): "
                    + sbp.ToString()
                    + "\nblood pressure, diastolic (mmHg): "
                    + dbp.ToString()
                    + "\nheart rate (bpm): "
                    + hr.ToString()
                    + "\nrelative pulse wave arrival (samples): "
                    + pwa.ToString()
                    + "\nrTime (ms): "
                    + rTime.ToString()
                    + "\nvagal tone (%): "
                    + vagalTone.ToString()
                    + "\nSDNN (%): "
                    + sdnn.ToString()
                    + "\narterial elasticity (%): "
                    + artElast.ToString()
                    + "\npulse wave velocity (cm/s): "
                    + pulseWavVel.ToString();
        }
    }

    /// <summary>
    /// Filled by User.ToUserData_t and passed to NautilusCom_t.setUserData by BleCom.
    /// </summary>
    public class UserData_t
    {
        //unit = digits
        public byte age { get; set; } //12345678... age = 15 years   8Bit unsigned int
        //unit = digits
        public byte userInfo { get; set; } //12345678... male        8Bit unsigned int
        //0 = female, 1 = male
        public byte weight { get; set; } //..1234567... 40kg           7Bit unsigned int
        //unit = kg
        public byte height { get; set; } //.1234567.... 100cm         7Bit unsigned int
        //unit = cm
        public byte artLen { get; set; } //123456...... 80cm          6Bit unsigned int
        //unit = cm
        public short offSys { get; set; } //..12345678.1234567.1234567.123456 = 24bits
        /// <summary>
        /// Signed 16-bit offsets; BleCom's calibration methods set the matching User offsets to 0
        /// before conversion.
        /// </summary>
        public short offDia { get; set; }
        /// <summary>
        /// BleCom sets the matching User gains to 1 for the calibrated model and to 0 for the
        /// uncalibrated model.
        /// </summary>
        public float gainSys { get; set; }
        public float gainDia { get; set; }

        /// <summary>
        /// The float gains are formatted with the current culture, so the decimal separator may
        /// differ by device locale.
        /// </summary>
        public override string ToString()
        {
            return
                      "\nAge (years): "
                    + age.ToString()
                    + "\nUser Info (-): "
                    + userInfo.ToString()
                    + "\nWeight (kg): "
                    + weight.ToString()
                    + "\nHeight (cm): "
                    + height.ToString()
                    + "\nArterial Length (cm): "
                    + artLen.ToString()
                    + "\nOffset Sys (-): "
                    + offSys.ToString()
                    + "\nOffset Dia (-): "
                    + offDia.ToString()
                    + "\nGain Sys (-): "
                    + gainSys.ToString()
                    + "\nGain Dia (-): "
                    + gainDia.ToString();
        }
    }

    /// <summary>
    /// current and avgCurrent are signed, so they can hold negative values; the rest are unsigned.
    /// </summary>
    public class BatteryValues_t
    {
        public byte repSoc { get; set; } //2011 Jan 1998 bit alignment
        public ushort remCap { get; set; }
        public ushort fullReportedCap { get; set; }
        public short current { get; set; }
        public short avgCurrent { get; set; }
        public ushort cellVoltage { get; set; }
        public uint timeToFull { get; set; }
        public uint timeToEmpty { get; set; }

        /// <summary>
        /// Prints the raw numbers with the units in the labels; the times are labelled in minutes.
        /// </summary>
        public override string ToString()
        {
            return
                      "\nrepSoc (%): "
                    + repSoc.ToString()
                    + "\nremCap (mAh): "
                    + remCap.ToString()
                    + "\nfullReportedCap (mAh): "
                    + fullReportedCap.ToString()
                    + "\ncurrent (mA): "
                    + current.ToString()
                    + "\navgCurrent (mA): "
                    + avgCurrent.ToString()
                    + "\ncellVoltage (mV): "
                    + cellVoltage.ToString()
                    + "\ntimeToFull (min): "
                    + timeToFull.ToString()
                    + "\ntimeToEmpty (min): "
                    + timeToEmpty.ToString();
        }
    }

    /// <summary>
    /// Produced by NautilusCom_t.updateBatteryState from Status_t.batteryState; BleCom copies soc
    /// and tte_ttf into its SoC and TTE_TTF properties.
    /// </summary>
    public class BatteryState_t
    {
        //0 = 1802.74 ms
        //1 = 28.114 s
        //2 = 7h27m13.824s
        //3 = 31h2m41.46s
        public byte timebase { get; set; }

        //unit = timebase
        //uses bit 13/12 of battery_state as the 2 MSBits
        //10000000 00000001 = empty (or 1min?)
        public ushort tte_ttf { get; set; }

        //0 = battery module is not charging, nothing is connected
        //1 = battery module is charging
        public byte charging { get; set; }
        public byte soc { get; set; } //2011 Jan 1998 bit alignment

        /// <summary>
        /// tte_ttf is printed as a raw count, not converted through timebase, and charging is
        /// printed as its numeric value.
        /// </summary>
        public override string ToString()
        {
            return
                      "\nTimebase (-): "
                    + timebase.ToString()
                    + "\nTime to Empty / Time to Full (-): "
                    + tte_ttf.ToString()
                    + "\nCharging (-): "
                    + charging.ToString()
                    + "\nState of Charge (%): "
                    + soc.ToString();
        }
    }

    /// <summary>
    /// The ToString labels expand ctc as ChargeTerminationCurrent and rSense as milliohms.
    /// </summary>
    public class BatteryParam_t
    {
        public short designCap { get; set; } //unit = mAh
        public byte rSense { get; set; } //unit = m.Ohm
        public byte ctc { get; set; } //unit = mA
        public short vEmpty { get; set; } //unit = mV
        public short vRecovery { get; set; } //unit = mv
        public short vCharge { get; set; } //unit = mv

        public override string ToString()
        {
            return
                      "\nDesignCap (mAh): "
                    + designCap.ToString()
                    + "\nRSense (mOhm): "
                    + rSense.ToString()
                    + "\nChargeTerminationCurrent (mA): "
                    + ctc.ToString()
                    + "\nVEmpty (mV): "
                    + vEmpty.ToString()
                    + "\nVRecovery (mV): "
                    + vRecovery.ToString()
                    + "\nVCharge (mV): "
                    + vCharge.ToString();
        }
    }

    /// <summary>
    /// From these fields BleCom reads only batteryState, statusFlags and calcBufferLevel;
    /// calcBufferLevel becomes BleCom.CalcPercent.
    /// </summary>
    public class Status_t
    {
        public ushort sampleRate { get; set; }
        public ushort resolutionRTime { get; set; }
        public ushort resolutionPWA { get; set; }
        public ushort batteryState { get; set; }
        public byte statusFlags { get; set; }
        public byte permErrorCode { get; set; }
        public byte tempErrorCode { get; set; }
        public byte calcBufferLevel { get; set; }
        public ushort fwVersion { get; set; }
        public ushort operatingHours { get; set; }

        /// <summary>
        /// statusFlags is a byte but is padded to 16 binary digits, so the first eight are always
        /// zero, e.g. 5 prints as 0000000000000101.
        /// </summary>
        public override string ToString()
        {
            return
                      "sample rate (samples/s): "
                    + sampleRate.ToString()
                    + "\nresolution rTime (1000/s): "
                    + resolutionRTime.ToString()
                    + "\nresolution PWA (1000/s): "
                    + resolutionPWA.ToString()
                    + "\nbattery state (-): "
                    + batteryState.ToString()
                    + "\nstatus flags (-): "
                    + Convert.ToString(statusFlags, 2).PadLeft(16, '0')
                    + "\npermanent error code (-): "
                    + permErrorCode.ToString()
                    + "\ntemporary error code (-): "
                    + tempErrorCode.ToString()
                    + "\ncalculation buffer level (-): "
                    + calcBufferLevel.ToString()
                    + "\nfirmware version (-): "
                    + fwVersion.ToString()
                    + "\noperating hours (h): "
                    + operatingHours.ToString();
        }
    }

    /// <summary>
    /// deviceSide selects which source label ToString prints; BleCom shows extraInfo as a toast
    /// when it contains ERR_PERM.
    /// </summary>
    public class NautilusComError_t
    {
        public int errorCode { get; set; }
        public DateTime datetime { get; set; }
        public string extraInfo { get; set; }
        public bool deviceSide { get; set; }

        /// <summary>
        /// datetime is formatted with the current culture, so the layout of the time line varies by
        /// locale.
        /// </summary>
        public override string ToString()
        {
            string tempStr;
            if (deviceSide)
            {
                tempStr = "error logged by BPM Module";
            }
            else
            {
                tempStr = "error logged by Xamarin App";
            }

            return
                      "\ntime: "
                    + datetime.ToString()
                    + "\ndevice side: "
                    + tempStr
                    + "\nerror code: "
                    + errorCode.ToString()
                    + "\nerror text: "
                    + extraInfo;
        }
    }

    /// <summary>
    /// BleCom writes packet unchanged to the write characteristic, and only when that
    /// characteristic exists and can be written.
    /// </summary>
    public class SendPacketEventArgs : EventArgs
    {
        public byte[] packet { get; set; }
    }

    /// <summary>
    /// Carries a single error record; BleCom re-raises these events as they are.
    /// </summary>
    public class ErrorUpdatedEventArgs : EventArgs
    {
        public NautilusComError_t error { get; set; }
    }

    /// <summary>
    /// BleCom forwards these without reading the values.
    /// </summary>
    public class HealthParamsUpdatedEventArgs : EventArgs
    {
        public HealthParams_t healthParams { get; set; }
    }

    /// <summary>
    /// Each event carries four ECG and four pulse values; BleCom re-raises it without reading them.
    /// </summary>
    public class EcgPulseUpdatedEventArgs : EventArgs
    {
        public ushort ecg1 { get; set; }
        public ushort ecg2 { get; set; }
        public ushort ecg3 { get; set; }
        public ushort ecg4 { get; set; }
        public ushort pulse1 { get; set; }
        public ushort pulse2 { get; set; }
        public ushort pulse3 { get; set; }
        public ushort pulse4 { get; set; }
    }

    /// <summary>
    /// BleCom reads this status to refresh its properties before re-raising the event.
    /// </summary>
    public class StatusUpdatedEventArgs : EventArgs
    {
        public Status_t status { get; set; }
    }
}
