/*
 * Writes a CSV export of measurements to the external storage folder: a localized header row from
 * GetCSVHeader, then one row per measurement from Measurement.ToCSVString, with the owning user's
 * name looked up by UserID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace CalriNia
{
    public class FileIO
    {
        readonly string SEP = ",";
        public FileIO()
        {
        }

        public bool WriteMeasurementsToCSV(List<User> users, List<Measurement> measurements)
        {
            string path = DependencyService.Get<IFileHelper>().GetExternalFilePath("") + "Export_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";

            try
            {
                string content = GetCSVHeader();

                // Write headers
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                // WriteAllBytes creates or overwrites the file with only the header, so it has to
                // run before the append below, which adds rows after it.
                File.WriteAllBytes(path, bytes);

                // Append measurements
                using (StreamWriter file = File.AppendText(path))
                {
                    foreach (Measurement m in measurements)
                        file.Write(m.ToCSVString(users.FirstOrDefault(u => u.ID == m.UserID).Username));
                }
            }
            catch (Exception)
            {
                // Any exception in the try block, whether from file access or from the user
                // lookup, is reported to the caller only as false.
                return false;
            }

            return true;
        }


        private string GetCSVHeader()
        {

            return "" + AppResources.CSV_User + SEP + AppResources.CSV_Datetime + SEP + AppResources.CSV_SBP + SEP + AppResources.CSV_DBP + SEP + AppResources.CSV_HR + "\n";
        }
    }
}
