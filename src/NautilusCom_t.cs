/*
 * Translates between the module's fixed 20-byte packets and typed data. receivePacket picks a
 * layout from packet[0], decodes the fields with BitConverter and raises one of the update events.
 * setUserData, getStatus and shutdown build packets through NewPacket and hand them out through
 * SendPacket for other code to transmit. Both directions share two pieces of state: the outgoing
 * frame counter and the last decoded status. The status drives error deduplication and
 * getFirmwareVersion, and reset clears both.
 */
using System;
using System.Collections.Generic;

namespace CalriNia
{
    /// <summary>
    /// Builds the 20-byte packets for the module and parses the module's packets into the data
    /// sets of NautilusCom.cs. Little-endian; byte 0 is the id, byte 19 the sender's frame counter.
    /// </summary>
    public class NautilusCom_t : INautilusCom
    {
        #region Init
        private const int PACKET_SIZE = 20;

        /// <summary>
        /// Lookups are always by name, so values may repeat: STATUS_SHUTDOWN shares 0x01 with
        /// ECG_PULSE.
        /// </summary>
        public static readonly Dictionary<string, byte> IdDictionary = new Dictionary<string, byte>
        {
            { "ECG_PULSE", 0x01 },
            { "HEALTH_PARAMS", 0x02 },
            { "STATUS", 0x03 },
            { "USER_DATA", 0x10 },
            { "GET_STATUS", 0x11 },
            { "SHUTDOWN", 0x12 },
            { "STATUS_SHUTDOWN", 0x01 },
        };

        /// <summary>
        /// Stamped into byte 19 of each packet built here, then incremented; as a byte it wraps
        /// from 255 back to 0.
        /// </summary>
        private byte frameCounter;
        /// <summary>
        /// Null until the first STATUS packet and again after reset.
        /// </summary>
        private Status_t lastStatus;
        #endregion

        #region Events
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nobody subscribes.
        /// </summary>
        public event EventHandler<SendPacketEventArgs> SendPacket = delegate { };
        public event EventHandler<HealthParamsUpdatedEventArgs> HealthParamsUpdated = delegate { };
        public event EventHandler<EcgPulseUpdatedEventArgs> EcgPulseUpdated = delegate { };
        public event EventHandler<StatusUpdatedEventArgs> StatusUpdated = delegate { };
        public event EventHandler<ErrorUpdatedEventArgs> ErrorUpdated = delegate { };
        #endregion

        #region Receive
        /// <summary>
        /// Parses one packet of the module by its id and raises the matching event.
        /// </summary>
        public void receivePacket(byte[] packet)
        {
            // Only ids 0x01 to 0x03 are decoded; any other id becomes an app-side error with the
            // id as its code. Fields are read at fixed offsets, so a packet too short for its
            // layout throws, and byte 19 is never read here.
            byte id = packet[0];
            if (id == IdDictionary["ECG_PULSE"])
            {
                EcgPulseUpdated(this, new EcgPulseUpdatedEventArgs
                {
                    ecg1 = BitConverter.ToUInt16(packet, 1),
                    ecg2 = BitConverter.ToUInt16(packet, 3),
                    ecg3 = BitConverter.ToUInt16(packet, 5),
                    ecg4 = BitConverter.ToUInt16(packet, 7),
                    pulse1 = BitConverter.ToUInt16(packet, 9),
                    pulse2 = BitConverter.ToUInt16(packet, 11),
                    pulse3 = BitConverter.ToUInt16(packet, 13),
                    pulse4 = BitConverter.ToUInt16(packet, 15),
                });
            }
            else if (id == IdDictionary["HEALTH_PARAMS"])
            {
                // Pressures and heart rate are single bytes (0 to 255); rTime spans bytes 6 to 9.
                HealthParamsUpdated(this, new HealthParamsUpdatedEventArgs
                {
                    healthParams = new HealthParams_t
                    {
                        sbp = packet[1],
                        dbp = packet[2],
                        hr = packet[3],
                        pwa = BitConverter.ToUInt16(packet, 4),
                        rTime = BitConverter.ToUInt32(packet, 6),
                        vagalTone = BitConverter.ToUInt16(packet, 10),
                        sdnn = BitConverter.ToUInt16(packet, 12),
                        artElast = BitConverter.ToUInt16(packet, 14),
                        pulseWavVel = BitConverter.ToUInt16(packet, 16),
                    }
                });
            }
            else if (id == IdDictionary["STATUS"])
            {
                Status_t status = new Status_t
                {
                    sampleRate = BitConverter.ToUInt16(packet, 1),
                    resolutionRTime = BitConverter.ToUInt16(packet, 3),
                    resolutionPWA = BitConverter.ToUInt16(packet, 5),
                    batteryState = BitConverter.ToUInt16(packet, 7),
                    statusFlags = packet[9],
                    permErrorCode = packet[10],
                    tempErrorCode = packet[11],
                    calcBufferLevel = packet[12],
                    fwVersion = BitConverter.ToUInt16(packet, 13),
                    operatingHours = BitConverter.ToUInt16(packet, 15),
                };
                // lastStatus is replaced before any event fires, so handlers already see the new
                // status, for example through getFirmwareVersion.
                Status_t previous = lastStatus;
                lastStatus = status;

                // Only a new error code is reported, not every status that still carries it.
                if (status.permErrorCode != 0 && status.permErrorCode != (previous?.permErrorCode ?? 0))
                    RaiseError(true, status.permErrorCode, "ERR_PERM " + status.permErrorCode);
                // Example: tempErrorCode values 0, 4, 4, 0, 4 in five statuses raise ERR_TEMP 4 on
                // the second and the fifth; a missing previous status counts as 0.
                if (status.tempErrorCode != 0 && status.tempErrorCode != (previous?.tempErrorCode ?? 0))
                    RaiseError(true, status.tempErrorCode, "ERR_TEMP " + status.tempErrorCode);

                // Raised after any error events from the same packet.
                StatusUpdated(this, new StatusUpdatedEventArgs { status = status });
            }
            else
            {
                RaiseError(false, id, "Unknown packet id " + id);
            }
        }

        private void RaiseError(bool deviceSide, int code, string info)
        {
            ErrorUpdated(this, new ErrorUpdatedEventArgs
            {
                error = new NautilusComError_t { deviceSide = deviceSide, errorCode = code, extraInfo = info, datetime = DateTime.Now }
            });
        }
        #endregion

        #region Send
        /// <summary>
        /// Bytes 1 to 5 take single-byte fields; the offsets 6, 8, 10 and 14 leave two bytes each
        /// for offSys and offDia and four for gainSys. Bytes 0 and 19 come from NewPacket.
        /// </summary>
        public void setUserData(UserData_t userData)
        {
            byte[] packet = NewPacket("USER_DATA");
            packet[1] = userData.age;
            packet[2] = userData.userInfo;
            packet[3] = userData.weight;
            packet[4] = userData.height;
            packet[5] = userData.artLen;
            BitConverter.GetBytes(userData.offSys).CopyTo(packet, 6);
            BitConverter.GetBytes(userData.offDia).CopyTo(packet, 8);
            BitConverter.GetBytes(userData.gainSys).CopyTo(packet, 10);
            BitConverter.GetBytes(userData.gainDia).CopyTo(packet, 14);
            SendPacket(this, new SendPacketEventArgs { packet = packet });
        }

        public void getStatus()
        {
            SendPacket(this, new SendPacketEventArgs { packet = NewPacket("GET_STATUS") });
        }

        public void shutdown()
        {
            SendPacket(this, new SendPacketEventArgs { packet = NewPacket("SHUTDOWN") });
        }

        private byte[] NewPacket(string id)
        {
            // Unused bytes stay zero, so GET_STATUS and SHUTDOWN carry only the id and the
            // counter.
            byte[] packet = new byte[PACKET_SIZE];
            packet[0] = IdDictionary[id];
            // Post-increment: the first packet after construction or reset carries 0, the next one
            // 1.
            packet[PACKET_SIZE - 1] = frameCounter++;
            return packet;
        }
        #endregion

        #region State
        /// <summary>
        /// "major.minor" of the last status's firmware version, or null before the first status.
        /// </summary>
        public string getFirmwareVersion()
        {
            if (lastStatus == null)
                return null;
            // High byte is major, low byte minor: 0x0203 (515) gives "2.3".
            return (lastStatus.fwVersion >> 8) + "." + (lastStatus.fwVersion & 0xFF);
        }

        /// <summary>
        /// Bits 0-6 state of charge, bit 7 charging, bits 8-13 tte_ttf, bits 14-15 timebase.
        /// </summary>
        public BatteryState_t updateBatteryState(ushort batteryState)
        {
            // Uses only its argument, not lastStatus. Example: 0x45C8 gives soc 72 (0x48),
            // charging 1, tte_ttf 5 and timebase 1.
            return new BatteryState_t
            {
                soc = (byte)(batteryState & 0x7F),
                charging = (byte)((batteryState >> 7) & 0x1),
                tte_ttf = (ushort)((batteryState >> 8) & 0x3F),
                timebase = (byte)((batteryState >> 14) & 0x3),
            };
        }

        public void reset()
        {
            // Next status has no previous one to compare with, so any error code it carries is
            // reported again.
            frameCounter = 0;
            lastStatus = null;
        }
        #endregion
    }
}
