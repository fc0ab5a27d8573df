using SQLite;
using System;


namespace CalriNia
{
    /// <summary>
    /// Stored as an SQLite row; one row per health-parameter packet received while a user is
    /// selected.
    /// </summary>
    public class Measurement
    {
        /// <summary>
        /// Measurement ID. Auto generated and auto incremented.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// ID user this measurement belongs to.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// Systolic blood pressure.
        /// </summary>
        public int SBP { get; set; }

        /// <summary>
        /// Diastolic blood pressure.
        /// </summary>
        public int DBP { get; set; }

        /// <summary>
        /// Heart rate.
        /// </summary>
        public int HR { get; set; }

        /// <summary>
        /// R Wave Time interval.
        /// </summary>
        public uint RTime { get; set; }

        /// <summary>
        /// Pulse Wave Amplitude.
        /// </summary>
        public uint PWA { set; get; }

        /// <summary>
        /// Vagal Tone.
        /// </summary>
        public int VT { get; set; }

        /// <summary>
        /// Standard Deviation of Normal to Normal beats.
        /// </summary>
        public int SDNN { get; set; }

        /// <summary>
        /// Arterial Elasticity.
        /// </summary>
        public int AE { get; set; }

        /// <summary>
        /// Pulse Wave Velocity.
        /// </summary>
        public int PWV { get; set; }

        /// <summary>
        /// Timestamp for the measurement.
        /// </summary>
        public DateTime Datetime { get; set; }

        public Measurement()
        {
            this.SBP = 0;
            this.DBP = 0;
            this.HR = 0;
            this.RTime = 0;
            this.PWA = 0;
            this.VT = 0;
            this.SDNN = 0;
            this.AE = 0;
            this.PWV = 0;
        }

        /// <summary>
        /// Copies the device fields one to one; no clamping is applied.
        /// </summary>
        public Measurement(int userID, HealthParams_t hp, DateTime datetime)
        {
            this.UserID = userID;
            this.SBP = hp.sbp;
            this.DBP = hp.dbp;
            this.HR = hp.hr;
            this.RTime = hp.rTime;
            this.PWA = hp.pwa;
            this.VT = hp.vagalTone;
            this.SDNN = hp.sdnn;
            this.AE = hp.artElast;
            this.PWV = hp.pulseWavVel;
            this.Datetime = datetime;
        }

        public override string ToString()
        {
            return
                "\nSystolic Blood Pressure (mmHg): " + SBP.ToString() +
                "\nDiastolic Blood Pressure (mmHg): " + DBP.ToString() +
                "\nHeart Rate (bpm): " + HR.ToString() +
                "\nRTime (ms): " + RTime.ToString() +
                "\nPWA (samples): " + PWA.ToString() +
                "\nVagal Tone (%): " + VT.ToString() +
                "\nSDNN (%): " + SDNN.ToString() +
                "\nArterial Elasticity (cm/s): " + AE.ToString() +
                "\nPulse Wave Velocity (cm/s): " + PWV.ToString() +
                "\nDatetime: " + Datetime.ToString();

        }
        
        /// <summary>
        /// Only user, time, SBP, DBP and HR are written; the column order must match the header
        /// built by FileIO.GetCSVHeader.
        /// </summary>
        public string ToCSVString()
        {
            string output = "";
            string SEP = ",";
            output += UserID.ToString() + SEP;
            // Uses the current culture's date format; a culture whose format contains a comma
            // splits this into extra columns.
            output += Datetime.ToString() + SEP;
            output += SBP.ToString() + SEP;
            output += DBP.ToString() + SEP;
            output += HR.ToString() + "\n";

            return output;
        }

        /// <summary>
        /// Same layout as ToCSVString(), with the user name in place of the numeric ID.
        /// </summary>
        public string ToCSVString(string username)
        {
            string output = "";
            string SEP = ",";
            // A name with a comma, quote or line break is quoted, so the row keeps its columns.
            output += (username.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? username : "\"" + username.Replace("\"", "\"\"") + "\"") + SEP;
            output += Datetime.ToString() + SEP;
            output += SBP.ToString() + SEP;
            output += DBP.ToString() + SEP;
            output += HR.ToString() + "\n";

            return output;
        }
    }
}
