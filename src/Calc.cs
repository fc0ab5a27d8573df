/*
 * Computes the median systolic and diastolic pressure over a trailing time window of a
 * HealthParams_t buffer that ends at the last entry's rTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalriNia
{
    public class Calc
    {
        public BloodPressure GetMedianBP(List<HealthParams_t> buffer, int seconds)
        {
            BloodPressure bp = new BloodPressure(0, 0);
            if (buffer.Count > 0)
            {
                List<BloodPressure> bps = new List<BloodPressure>();
                int i = buffer.Count - 1;
                uint rt = buffer[i].rTime;
                // Walks backwards and stops at the first entry older than the window, e.g. last
                // rTime 50000 with 10 seconds keeps entries at or above 40000. uint minus int is
                // evaluated as long, so a bound below zero includes the whole buffer.
                for (; i >= 0 && buffer[i].rTime >= rt - (seconds*1000); i--)
                {
                    // Entries with a zero reading are left out; if none remain, 0/0 is returned.
                    if (buffer[i].sbp != 0 && buffer[i].dbp != 0)
                        bps.Add(new BloodPressure(buffer[i].sbp, buffer[i].dbp));
                }

                if (bps.Count != 0)
                {
                    bp.Systolic = (int)GetMedian(bps.Select(b => b.Systolic).ToArray());
                    bp.Diastolic = (int)GetMedian(bps.Select(b => b.Diastolic).ToArray());
                }
            }
            return bp;
        }

        private double GetMedian(int[] array)
        {
            // Sorts the passed array in place. An even count averages the middle two, e.g. {110,
            // 120, 130, 140} gives 125.0; the caller's int cast truncates 120.5 to 120.
            Array.Sort(array);

            var count = array.Length;
            var middleIndex = count / 2;

            if (count % 2 == 0)
            {
                return (array[middleIndex] + array[middleIndex - 1]) / 2.0;
            }

            return array[middleIndex];
        }
    }
}
