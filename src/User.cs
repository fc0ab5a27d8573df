using System;
using System.Collections.Generic;

using SQLite;
using Xamarin.Forms;

namespace CalriNia
{
    /// <summary>
    /// SQLite row for a user profile; properties marked Ignore are not stored.
    /// </summary>
    public class User
    {
        // Default values must always be set!
        public const int DEFAULT_AGE = 50;
        public const int DEFAULT_HEIGHT = 180;
        public const int DEFAULT_WEIGHT = 80;

        /// <summary>
        /// User ID. Auto generated and auto incremented.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Age of the user.
        /// </summary>
        public int Age { get; set; }

        public enum Sexes
        {
            Female,
            Male
        }
        /// <summary>
        /// Height of the user, in cm.
        /// </summary>
        public int Height { get; set; }
        /// <summary>
        /// Weight of the user, in kg.
        /// </summary>

        public int Weight { get; set; }
        /// <summary>
        /// Arterial length of the user, in cm.
        /// </summary>
        public int ArterialLength { get; set; }

        /// <summary>
        /// If user is a smoker or not. 
        /// </summary>
        public bool IsSmoker { get; set; }

        /// <summary>
        /// If user is medicated or not.
        /// </summary>
        public bool IsMedicated { get; set; }
        /// <summary>
        /// 0 if user is female, 1 if male.
        /// </summary>
        public int Sex { get; set; }
        /// <summary>
        /// If user is calibrated or not.
        /// </summary>
        public bool IsCalibrated { get; set; }
        /// <summary>
        /// Date user was calibrated.
        /// </summary>
        public DateTime CalibrationDate { get; set; }
        /// <summary>
        /// Calibration systolic offset.
        /// </summary>
        public int OffsetSys { get; set; } 
        /// <summary>
        /// Calibration diastolic offset.
        /// </summary>
        public int OffsetDia { get; set; }
        /// <summary>
        /// Calibration systolic gain.
        /// </summary>
        public float GainSys { get; set; }
        /// <summary>
        /// Calibration diastolic gain.
        /// </summary>
        public float GainDia { get; set; }


        /// <summary>
        /// User entered blood pressure
        /// </summary>
        [Ignore]
        public BloodPressure EnteredBP { get; set; }

        /// <summary>
        /// Calibrated blood pressure
        /// </summary>
        [Ignore]
        public BloodPressure MeasuredBP { get; set; }

        /// <summary>
        /// List of measurements preloaded from storage.
        /// </summary>
        [Ignore]
        public List<Measurement> Measurements { get; set; }

        // Empty constructor
        public User()
        {
            this.Username = "";  
            this.Age = DEFAULT_AGE;
            this.Height = DEFAULT_HEIGHT;
            this.Weight = DEFAULT_WEIGHT;
            // Default arterial length in cm, set alongside the other defaults.
            this.ArterialLength = 108;
            this.Sex = (int)Sexes.Female;
            this.IsCalibrated = false;
            this.OffsetSys = 0;
            this.OffsetDia = 0;
            // A new user starts with zero gain and zero offset until calibrated.
            this.GainSys = 0;
            this.GainDia = 0;
            this.CalibrationDate = DateTime.MinValue;
            this.IsSmoker = false;
            this.IsMedicated = false;
        }

        /// <summary>
        /// Gives all body values as zero instead of the defaults; the argument's value is not used.
        /// </summary>
        public User(bool isempty)
        {
            this.Username = "";
            this.Age = 0;
            this.Height = 0;
            this.Weight = 0;
            this.ArterialLength = 0;
            this.Sex = (int)Sexes.Female;
            this.IsCalibrated = false;
            this.OffsetSys = 0;
            this.OffsetDia = 0;
            this.GainSys = 0;
            this.GainDia = 0;
            this.CalibrationDate = DateTime.MinValue;
            this.IsSmoker = false;
            this.IsMedicated = false;
        }

        /// <summary>
        /// Human readable string of all user parameters.
        /// </summary>
        /// <returns>Human readable string of all user parameters.</returns>
        public override string ToString()
        {
            return
                "\nID: " + ID.ToString() +
                "\nUsername: " + Username +
                "\nAge: " + Age.ToString() +
                "\nHeight: " + Height.ToString() +
                "\nWeight: " + Weight.ToString() +
                "\nArterial Length: " + ArterialLength.ToString() +
                "\nSex: " + Sex.ToString() +
                "\nIsSmoker: " + IsSmoker.ToString() +
                "\nIsMedicated: " + IsMedicated.ToString() +
                "\nIsCalibrated: " + IsCalibrated.ToString() +
                "\nCalibration Offset Systolic: " + OffsetSys.ToString() +
                "\nCalibration Offset Diastolic: " + OffsetDia.ToString() +
                "\nCalibration Gain Systolic: " + GainSys.ToString() +
                "\nCalibration Gain Diastolic: " + GainDia.ToString() +
                "\nCalibration Date: " + CalibrationDate.ToString();
        }

        /// <summary>
        /// Convert class members of User to UserData_t format.
        /// </summary>
        /// <returns>The UserData_t parameters.</returns>
        public UserData_t ToUserData_t()
        {
            UserData_t data = new UserData_t();
            // Byte casts keep only the low 8 bits, so values above 255 wrap, e.g. 300 becomes 44.
            data.age = (byte)Age;

            // Sex
            data.userInfo = (byte)Sex;
            
            // Format
            data.userInfo += 0x2;

            if (IsSmoker)
                data.userInfo += 0xC;
            else
                data.userInfo += 0x8;
            if (IsMedicated)
                data.userInfo += 0x30;
            else
                data.userInfo += 0x20;

            data.weight = (byte)Weight;
            data.height = (byte)Height;
            data.artLen = (byte)ArterialLength;
            // Int16 casts keep only the low 16 bits of the offsets.
            data.offSys = (short)OffsetSys;
            data.offDia = (short)OffsetDia;
            data.gainSys = GainSys;
            data.gainDia = GainDia;

            return data;
        }
    }
}
