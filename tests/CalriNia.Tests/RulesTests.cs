/*
 * Tests the measurement rules without a phone. It covers the median blood pressure over a time
 * window, the bounds of the two validators, and how DataStorage filters, clamps and smooths
 * incoming readings. DataStorage is fed by calling its private event handler through reflection,
 * with a null sender, just as a module reading would arrive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CalriNia;
using Xunit;

namespace CalriNia.Tests
{
    public class RulesTests
    {
        private static HealthParams_t Reading(uint rTime, int sbp, int dbp)
        {
            // Only rTime, SBP and DBP are set; the byte casts hold values up to 255.
            return new HealthParams_t { rTime = rTime, sbp = (byte)sbp, dbp = (byte)dbp };
        }

        [Fact]
        public void MedianBloodPressureOfTheWindow()
        {
            var calc = new Calc();
            // An empty buffer yields 0 over 0.
            Assert.Equal((0, 0), Pair(calc.GetMedianBP(new List<HealthParams_t>(), 20)));

            var buffer = new List<HealthParams_t>
            {
                Reading(70000, 200, 150),   // just outside a 30 s window before 100001
                Reading(71001, 110, 70),
                Reading(80000, 0, 0),       // no result: skipped
                Reading(90000, 140, 90),
                Reading(95000, 120, 80),
                Reading(100001, 131, 85),
            };
            // Even count: the two middle values are averaged and truncated.
            Assert.Equal((125, 82), Pair(calc.GetMedianBP(buffer, 30)));
        }

        private static (int, int) Pair(BloodPressure bp) { return (bp.Systolic, bp.Diastolic); }

        [Fact]
        public void ValidatorBounds()
        {
            var bp = new BPValidator(true);
            // Systolic 70 and 250 and diastolic 30 and 149 pass. 100 over 100 fails although each
            // value lies within its range.
            Assert.True(bp.Validate(new BloodPressure(70, 30)).IsValid);
            Assert.True(bp.Validate(new BloodPressure(250, 149)).IsValid);
            Assert.False(bp.Validate(new BloodPressure(251, 80)).IsValid);
            Assert.False(bp.Validate(new BloodPressure(120, 29)).IsValid);
            Assert.False(bp.Validate(new BloodPressure(100, 100)).IsValid);

            var users = new UserValidator(true);
            Assert.True(users.Validate(new User { Username = "A", Age = 18 }).IsValid);
            Assert.False(users.Validate(new User { Username = "", Age = 40 }).IsValid);
            Assert.False(users.Validate(new User { Username = "A", Age = 128 }).IsValid);
            Assert.False(users.Validate(new User { Username = "A", Height = 49 }).IsValid);
            Assert.False(users.Validate(new User { Username = "A", ArterialLength = 201 }).IsValid);
        }

        /// <summary>Feeds health packets to DataStorage the way BleCom raises them.</summary>
        private static void Feed(DataStorage storage, HealthParams_t reading)
        {
            // The handler is non-public, so it is looked up by name and invoked with a null
            // sender.
            typeof(DataStorage).GetMethod("HealthParamsUpdated", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(storage, new object[] { null, new HealthParamsUpdatedEventArgs { healthParams = reading } });
        }

        [Fact]
        public void HighSystolicAndLowDiastolicNeedTheLastThreeToAgree()
        {
            var storage = new DataStorage(true);
            Feed(storage, Reading(1, 120, 80));
            Feed(storage, Reading(2, 160, 45));
            // Fewer than three readings: 160 is held back, 45 passes (the average counts as 0).
            Assert.Equal((120, 45), (storage.CurrentSBP, storage.CurrentDBP));

            Feed(storage, Reading(3, 170, 80));
            // Average of the last three SBP (120+160+170)/3 = 150 lets 170 in.
            Assert.Equal(170, storage.CurrentSBP);
            Feed(storage, Reading(4, 40, 40));
            // DBP average (45+80+40)/3 = 55 keeps 40 out; SBP 40 is clamped to 70.
            Assert.Equal((70, 80), (storage.CurrentSBP, storage.CurrentDBP));
        }

        [Fact]
        public void ClampsSmoothsAndKeepsValuesOfZeroFields()
        {
            var storage = new DataStorage(true);
            Feed(storage, new HealthParams_t { sbp = 60, dbp = 20, hr = 250, vagalTone = 150, sdnn = 250, pulseWavVel = 100 });
            // Out-of-range values are pulled to the limits: SBP 60 to 70, DBP 20 to 30 and HR 250
            // to 245.
            Assert.Equal((70, 30, 245), (storage.CurrentSBP, storage.CurrentDBP, storage.CurrentHR));
            // Each cumulative value mixes 0.2 of the new reading with 0.8 of the previous one,
            // which starts at 100 for VT, so VT = 30 + 80 = 110.
            Assert.Equal(0.2f * 150 + 0.8f * 100, storage.CumulativeVT, 3);
            // SDNN 250 is capped at 200 before smoothing, giving 40 + 80 = 120.
            Assert.Equal(0.2f * 200 + 0.8f * 100, storage.CumulativeSDNN, 3);
            // PWV 100 is raised to 300, and the previous value is also 300, so the result stays
            // 300.
            Assert.Equal(0.2f * 300 + 0.8f * 300, storage.CumulativePWV, 3);

            // A reading of all zeros leaves the current values unchanged.
            Feed(storage, new HealthParams_t { sbp = 0, dbp = 0, hr = 0 });
            Assert.Equal((70, 30, 245), (storage.CurrentSBP, storage.CurrentDBP, storage.CurrentHR));
        }
    }
}
