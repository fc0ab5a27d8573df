/*
 * Holds app-wide constants. DataStorage clamps each incoming reading to its MIN/MAX pair, so a
 * systolic value of 300 is stored as 250 and a heart rate of 10 as 29.
 */
namespace CalriNia
{
    public static class Globals
    {
        public const string APP_NAME = "VivaVita";

        public const int MEDIAN_SECONDS = 20;

        // Whitelisted boundaries for misbehaviour
        public const int SYS_MIN = 70;
        public const int SYS_MAX = 250;
        public const int DIA_MIN = 30;
        public const int DIA_MAX = 150;
        public const int HR_MIN = 29;
        public const int HR_MAX = 245;
        public const int VT_MIN = 0;
        public const int VT_MAX = 200;
        public const int SDNN_MIN = 0;
        public const int SDNN_MAX = 200;
        public const int PWV_MIN = 300;
        public const int PWV_MAX = 1300;


        /// <summary>
        /// Pairs Unit values with unit labels: weight has one entry per Unit, with index 0 for
        /// Metric and 1 for Imperial.
        /// </summary>
        public struct SystemOfUnits
        {
            public enum Unit:int
            {
                Metric,
                Imperial,
            }

            // Manual, since we do not want to rely on localization.
            public static string[] weight = { "kg", "lbs" };
            public static string[] length = { "cm", "inch", "ft" };
        }
    }
}
