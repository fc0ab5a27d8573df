using System;
using SQLite;

namespace CalriNia
{
    /// <summary>
    /// Stored as an SQLite row keyed by ID; the constructor always sets ID 0.
    /// </summary>
    public class UISettings
    {
        /// <summary>
        /// Primary key used for database.
        /// </summary>
        [PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// Previous login success.
        /// </summary>
        public bool LoginSuccess { get; set; }
        /// <summary>
        /// Date previous login.
        /// </summary>
        public DateTime LoginDate { set; get; }


        public UISettings()
        {
            // Settings are kept in the one row with ID 0.
            this.ID = 0;
            this.LoginDate = DateTime.Now;
            this.LoginSuccess = false;
        }
        public override string ToString()
        {
            return
                "\nID: " + ID.ToString() +
                "\nLoginSuccess: " + LoginSuccess.ToString() +
                "\nLoginDate: " + LoginDate.ToString();
        }
    }
}
