// Stand-in for the blood-pressure sensor module (a device, not to be had here), behind the
// Plugin.BLE stand-in. It keeps the packet layout that the comments of src/NautilusCom_t.cs give:
// while notifications are on it streams ECG and pulse at 200 samples/s, one HEALTH_PARAMS per
// beat and a STATUS every 5 s, and it answers USER_DATA, GET_STATUS and SHUTDOWN written to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Stubs;

namespace Plugin.BLE
{
    public class SimulatedModule : IDevice, IService
    {
        public static readonly Guid ServiceId = Guid.Parse("f3090010-4a03-4c71-8d16-549852aba4c5");
        private static readonly Guid WriteId = Guid.Parse("f3090011-4a03-4c71-8d16-549852aba4c5");
        private static readonly Guid[] ReadIds =
        {
            Guid.Parse("f3090012-4a03-4c71-8d16-549852aba4c5"), Guid.Parse("f3090013-4a03-4c71-8d16-549852aba4c5"), Guid.Parse("f3090014-4a03-4c71-8d16-549852aba4c5")
        };

        private const byte ECG_PULSE = 0x01, HEALTH_PARAMS = 0x02, STATUS = 0x03, USER_DATA = 0x10, GET_STATUS = 0x11, SHUTDOWN = 0x12;
        private const byte STATUS_SHUTDOWN = 0x01;
        private const int SAMPLE_RATE = 200, BEATS_FOR_RESULT = 12, STATUS_PERIOD_MS = 5000;

        private readonly object sync = new object();
        private readonly Random random;
        private readonly List<Characteristic> characteristics;
        private Timer timer;
        private DateTime connectedAt;
        private long samplesSent;
        private byte frame;
        private double nextBeat, lastBeat, rr = 0.85, ptt = 0.2;
        private int beats, lastStatusMs;
        private double soc = 100, vagalTone = 100, sdnn = 100;
        private int sbpModel = 120, dbpModel = 80;

        public SimulatedModule(Guid id, string name)
        {
            Id = id;
            Name = name;
            random = new Random(id.GetHashCode());
            characteristics = new[] { WriteId }.Concat(ReadIds).Select(c => new Characteristic(this, c)).ToList();
        }

        public Guid Id { get; }
        public string Name { get; }
        public DeviceState State { get; private set; } = DeviceState.Disconnected;
        /// <summary>False once the module switched itself off (SHUTDOWN): it is gone until the next run.</summary>
        public bool PoweredOn { get; set; } = true;
        /// <summary>The last user data written to it: age, userInfo, weight, height, artLen, offSys, offDia, gainSys, gainDia.</summary>
        public byte[] UserData { get; private set; } = new byte[20];
        /// <summary>Drops the link from the module's side; the radio sets it on connect.</summary>
        internal Action ShutDown { get; set; }

        /// <summary>
        /// Requests nothing and always reports success; Plugin.BLE passes the request on to the
        /// platform's Bluetooth stack.
        /// </summary>
        public bool UpdateConnectionInterval(ConnectionInterval interval) { return true; }

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.FromResult<IService>(id == ServiceId && State == DeviceState.Connected ? this : null);
        }

        Task<ICharacteristic> IService.GetCharacteristicAsync(Guid id)
        {
            return Task.FromResult<ICharacteristic>(characteristics.FirstOrDefault(c => c.Id == id));
        }

        Guid IService.Id { get { return ServiceId; } }

        internal void Connect()
        {
            lock (sync)
            {
                State = DeviceState.Connected;
                connectedAt = DateTime.Now;
                samplesSent = 0;
                beats = 0;
                lastStatusMs = -STATUS_PERIOD_MS;
                nextBeat = 0.3;
                lastBeat = 0;
            }
        }

        internal void Disconnect()
        {
            lock (sync)
            {
                State = DeviceState.Disconnected;
                StopStream();
            }
        }

        private void StartStream()
        {
            lock (sync)
                timer = timer ?? new Timer(_ => Tick(), null, 20, 20);
        }

        private void StopStream()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private int UptimeMs { get { return (int)(DateTime.Now - connectedAt).TotalMilliseconds; } }

        /// <summary>Sends every packet that is due by now.</summary>
        private void Tick()
        {
            lock (sync)
            {
                if (timer == null)
                    return;
                long due = (long)((DateTime.Now - connectedAt).TotalSeconds * SAMPLE_RATE);
                while (samplesSent + 4 <= due)
                {
                    var packet = new byte[20];
                    packet[0] = ECG_PULSE;
                    for (int i = 0; i < 4; i++)
                    {
                        double t = (samplesSent + i) / (double)SAMPLE_RATE;
                        if (t >= nextBeat)
                            Beat(t);
                        Put(packet, 1 + 2 * i, (ushort)(6100 + 725 * Ecg(t - lastBeat)));
                        Put(packet, 9 + 2 * i, (ushort)(6000 + Pulse(t - lastBeat)));
                    }
                    samplesSent += 4;
                    Notify(packet);
                }
                if (UptimeMs - lastStatusMs >= STATUS_PERIOD_MS)
                    SendStatus(0);
            }
        }

        /// <summary>ECG in volts, t seconds after the last R peak: R peak, T wave, P wave.</summary>
        private double Ecg(double t)
        {
            return 0.6 * Gauss(t, 0, 0.012) - 0.075 * Gauss(t, 0.03, 0.01) + 0.15 * Gauss(t, 0.28, 0.05) + 0.05 * Gauss(t, rr - 0.16, 0.03);
        }

        /// <summary>Pulse wave (raw counts around 0), arriving ptt seconds after the R peak.</summary>
        private double Pulse(double t)
        {
            double s = t - ptt;
            if (s < 0)
                s += rr;
            double wave = s < 0.12 ? s / 0.12 : Math.Exp(-(s - 0.12) / 0.25);
            return -500 + 1000 * wave;
        }

        private static double Gauss(double t, double center, double width)
        {
            return Math.Exp(-(t - center) * (t - center) / (2 * width * width));
        }

        /// <summary>An R peak at t seconds: the module reports the last beat's health values.</summary>
        private void Beat(double t)
        {
            lastBeat = t;
            rr = 60.0 / (70 + random.Next(-3, 4));
            nextBeat = t + rr;
            beats = Math.Min(beats + 1, BEATS_FOR_RESULT);
            ptt = 0.19 + random.NextDouble() * 0.02;
            vagalTone = Math.Max(0, Math.Min(200, vagalTone + random.Next(-10, 11)));
            sdnn = Math.Max(0, Math.Min(200, sdnn + random.Next(-10, 11)));

            int sbp = 0, dbp = 0;
            if (beats >= BEATS_FOR_RESULT)
            {
                int modelSys = sbpModel + random.Next(-4, 5), modelDia = dbpModel + random.Next(-3, 4);
                float gainSys = BitConverter.ToSingle(UserData, 10), gainDia = BitConverter.ToSingle(UserData, 14);
                short offSys = BitConverter.ToInt16(UserData, 6), offDia = BitConverter.ToInt16(UserData, 8);
                sbp = gainSys == 0 ? modelSys : (int)Math.Round(modelSys * gainSys + offSys);
                dbp = gainDia == 0 ? modelDia : (int)Math.Round(modelDia * gainDia + offDia);
            }

            var packet = new byte[20];
            packet[0] = HEALTH_PARAMS;
            packet[1] = (byte)Math.Max(0, Math.Min(255, sbp));
            packet[2] = (byte)Math.Max(0, Math.Min(255, dbp));
            packet[3] = (byte)Math.Round(60 / rr);
            Put(packet, 4, (ushort)(ptt * 1000));
            BitConverter.GetBytes((uint)UptimeMs).CopyTo(packet, 6);
            Put(packet, 10, (ushort)vagalTone);
            Put(packet, 12, (ushort)sdnn);
            Put(packet, 14, (ushort)(60 + random.Next(-5, 6)));
            Put(packet, 16, (ushort)(UserData[5] / ptt));
            Notify(packet);
        }

        private void SendStatus(byte flags)
        {
            lastStatusMs = UptimeMs;
            soc = Math.Max(0, 100 - UptimeMs / 60000.0);
            int tte = (int)(soc / 100 * 40);
            var packet = new byte[20];
            packet[0] = STATUS;
            Put(packet, 1, SAMPLE_RATE);
            Put(packet, 3, 1000);
            Put(packet, 5, 1000);
            Put(packet, 7, (ushort)((int)soc | (tte << 8) | (2 << 14)));
            packet[9] = flags;
            packet[12] = (byte)beats;
            Put(packet, 13, 0x0102);
            Put(packet, 15, 42);
            Notify(packet);
        }

        /// <summary>A packet the app wrote to the module.</summary>
        internal void Receive(byte[] packet)
        {
            lock (sync)
            {
                if (State != DeviceState.Connected || packet.Length < 20)
                    return;
                switch (packet[0])
                {
                    case USER_DATA:
                        UserData = packet.ToArray();
                        break;
                    case GET_STATUS:
                        SendStatus(0);
                        break;
                    case SHUTDOWN:
                        SendStatus(STATUS_SHUTDOWN);
                        PoweredOn = false;
                        StopStream();
                        var shutDown = ShutDown;
                        Task.Run(async () => { await Task.Delay(200); shutDown?.Invoke(); });
                        break;
                }
            }
        }

        private static void Put(byte[] packet, int offset, ushort value)
        {
            packet[offset] = (byte)value;
            packet[offset + 1] = (byte)(value >> 8);
        }

        private void Notify(byte[] packet)
        {
            packet[19] = frame++;
            characteristics[1].Notify(packet);
        }

        private class Characteristic : ICharacteristic
        {
            private readonly SimulatedModule module;
            private bool updating;

            public Characteristic(SimulatedModule module, Guid id)
            {
                this.module = module;
                Id = id;
            }

            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
            public Guid Id { get; }
            public byte[] Value { get; private set; } = new byte[0];
            public bool CanWrite { get { return Id == WriteId; } }
            public CharacteristicWriteType WriteType { get; set; }

            public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default(CancellationToken))
            {
                module.Receive(data);
                return Task.FromResult(true);
            }

            public Task StartUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                updating = true;
                if (Id == ReadIds[0])
                    module.StartStream();
                return Task.CompletedTask;
            }

            public Task StopUpdatesAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                updating = false;
                if (Id == ReadIds[0])
                    module.StopStream();
                return Task.CompletedTask;
            }

            /// <summary>Delivers a notification on the main thread, with the value it carries.</summary>
            public void Notify(byte[] packet)
            {
                if (!updating)
                    return;
                var copy = packet.ToArray();
                Phone.OnMainThread(() =>
                {
                    Value = copy;
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                });
            }
        }
    }
}
