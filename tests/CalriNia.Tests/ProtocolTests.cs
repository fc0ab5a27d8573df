/*
 * Tests the module protocol class on its own, without a phone. Packets are built as 20-byte arrays
 * and passed to receivePacket, and the events it raises are caught into locals for checking.
 * Outgoing packets are caught through the SendPacket event, and battery decoding is called
 * directly.
 */
using System;
using System.Collections.Generic;
using CalriNia;
using Xunit;

namespace CalriNia.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// Byte 0 is the packet id, and each field is copied at its offset; all other bytes stay
        /// zero.
        /// </summary>
        private static byte[] Packet(byte id, params (int offset, byte[] bytes)[] fields)
        {
            var packet = new byte[20];
            packet[0] = id;
            foreach (var field in fields)
                field.bytes.CopyTo(packet, field.offset);
            return packet;
        }

        /// <summary>
        /// Gives two bytes in the machine's byte order, low byte first on little-endian hosts.
        /// </summary>
        private static byte[] U16(int value) { return BitConverter.GetBytes((ushort)value); }

        [Fact]
        public void ParsesEachModulePacketIntoItsFields()
        {
            var com = new NautilusCom_t();
            EcgPulseUpdatedEventArgs ecg = null;
            HealthParams_t health = null;
            Status_t status = null;
            com.EcgPulseUpdated += (s, e) => ecg = e;
            com.HealthParamsUpdated += (s, e) => health = e.healthParams;
            com.StatusUpdated += (s, e) => status = e.status;

            // Type 0x01 carries eight 16-bit values at offsets 1 to 15, read as four ECG channels
            // and then four pulse channels.
            com.receivePacket(Packet(0x01, (1, U16(6100)), (3, U16(6200)), (5, U16(6300)), (7, U16(6400)), (9, U16(5000)), (11, U16(5100)), (13, U16(5200)), (15, U16(7000))));
            Assert.Equal(new[] { 6100, 6200, 6300, 6400, 5000, 5100, 5200, 7000 },
                new int[] { ecg.ecg1, ecg.ecg2, ecg.ecg3, ecg.ecg4, ecg.pulse1, ecg.pulse2, ecg.pulse3, ecg.pulse4 });

            // Type 0x02 carries single bytes for SBP, DBP and HR at 1 to 3, a 16-bit value at 4, a
            // 32-bit rTime at 6 and four more 16-bit values at 10 to 16.
            com.receivePacket(Packet(0x02, (1, new byte[] { 121, 79, 68 }), (4, U16(190)), (6, BitConverter.GetBytes(123456u)), (10, U16(110)), (12, U16(95)), (14, U16(60)), (16, U16(540))));
            Assert.Equal((121, 79, 68, 190, 123456u, 110, 95, 60, 540),
                ((int)health.sbp, (int)health.dbp, (int)health.hr, (int)health.pwa, health.rTime, (int)health.vagalTone, (int)health.sdnn, (int)health.artElast, (int)health.pulseWavVel));

            // In type 0x03, bytes 9 and 12 carry the status flags and buffer level. The 16-bit
            // 0x0102 at offset 13 reads back as firmware "1.2".
            com.receivePacket(Packet(0x03, (1, U16(200)), (3, U16(1000)), (5, U16(500)), (7, U16(0x8A55)), (9, new byte[] { 1, 0, 0, 7 }), (13, U16(0x0102)), (15, U16(42))));
            Assert.Equal((200, 1000, 500, 0x8A55, 1, 7, 42), ((int)status.sampleRate, (int)status.resolutionRTime, (int)status.resolutionPWA, (int)status.batteryState, (int)status.statusFlags, (int)status.calcBufferLevel, (int)status.operatingHours));
            Assert.Equal("1.2", com.getFirmwareVersion());
        }

        [Fact]
        public void BuildsUserDataFromTheUsersProfile()
        {
            var com = new NautilusCom_t();
            var sent = new List<byte[]>();
            com.SendPacket += (s, e) => sent.Add(e.packet);
            var user = new User { Age = 40, Sex = (int)User.Sexes.Male, IsSmoker = true, IsMedicated = false, Weight = 75, Height = 170, ArterialLength = 60, OffsetSys = -7, OffsetDia = 4, GainSys = 1, GainDia = 1 };

            // Each setUserData call sends one packet; the profile changes between the two calls so
            // their flag bytes can be compared.
            com.setUserData(user.ToUserData_t());
            user.IsSmoker = false;
            user.IsMedicated = true;
            user.Sex = (int)User.Sexes.Female;
            com.setUserData(user.ToUserData_t());

            byte[] p = sent[0];
            // The flag sum for the first profile is 47; the one for the second, checked below, is
            // 58.
            Assert.Equal(new byte[] { 0x10, 40, 1 + 0x2 + 0xC + 0x20, 75, 170, 60 }, p[0..6]);
            Assert.Equal((-7, 4, 1f, 1f), (BitConverter.ToInt16(p, 6), BitConverter.ToInt16(p, 8), BitConverter.ToSingle(p, 10), BitConverter.ToSingle(p, 14)));
            // Female, not a smoker, medicated; the frame counter differs between the two packets.
            Assert.Equal(0x2 + 0x8 + 0x30, sent[1][2]);
            // Byte 19 holds the frame counter.
            Assert.NotEqual(sent[0][19], sent[1][19]);
        }

        [Fact]
        public void DecodesTheBatteryState()
        {
            // soc 85, charging, tte_ttf 0x3A (bits 12 and 13 set), timebase 2.
            var state = new NautilusCom_t().updateBatteryState((ushort)(85 | 0x80 | (0x3A << 8) | (2 << 14)));
            // The packed value is 85 + 128 + 14848 + 32768 = 47829, which fits a ushort; each
            // field must come back unchanged.
            Assert.Equal((85, 1, 0x3A, 2), ((int)state.soc, (int)state.charging, (int)state.tte_ttf, (int)state.timebase));
        }

        [Fact]
        public void ReportsANewPermanentErrorOnceAndUnknownIdsAsAppErrors()
        {
            var com = new NautilusCom_t();
            var errors = new List<NautilusComError_t>();
            com.ErrorUpdated += (s, e) => errors.Add(e.error);
            // Byte 10 of a status packet, here 5, is reported as a permanent device-side error.
            byte[] withError = Packet(0x03, (10, new byte[] { 5 }));

            com.receivePacket(withError);
            com.receivePacket(withError);
            // The same packet twice raises only one event, because the error code hasn't changed.
            Assert.Single(errors);
            Assert.True(errors[0].deviceSide);
            Assert.Equal((5, "ERR_PERM 5"), (errors[0].errorCode, errors[0].extraInfo));

            // 0x7F is not a known packet id, so it raises a second, app-side error.
            com.receivePacket(Packet(0x7F));
            Assert.False(errors[1].deviceSide);
        }
    }
}
