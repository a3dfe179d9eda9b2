/*
 * Stand-in for the H6H2 controller, which is a device and is not rebuilt here. It answers the wire
 * protocol of the program on a pseudo-terminal: ACK for every valid frame, then the answer of the
 * protocol table. It keeps what it is sent: a 16 MiB memory of 0xFF for the settings, the flash
 * records (cleared by erase) and the clock. One line per command goes to Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Configurator.Device;
using Configurator.Update.Firmware;
using Configurator.Utilities;

namespace Configurator.FakeDevice
{
    public sealed class FakeDevice : IDisposable
    {
        private const byte Stx = 0x02;
        private const byte Ack = 0x06;
        private const byte ErrorModId = 0xFF;
        private const byte Iam = 149;
        private readonly List<byte> _received = new List<byte>();
        private PseudoTerminal _terminal;
        private Thread _thread;
        private volatile bool _running;

        public FakeDevice(ushort firmwareBuild = 200, byte microController = 1)
        {
            FirmwareBuild = firmwareBuild;
            MicroController = microController;
            Memory = Enumerable.Repeat((byte)0xFF, 16 * 1024 * 1024).ToArray();
        }

        public ushort FirmwareBuild { get; }
        public byte MicroController { get; }
        public byte[] Memory { get; }
        public List<HexDataRecord> Records { get; } = new List<HexDataRecord>();
        public DateTime? Clock { get; private set; }
        public Action<string> Log { get; set; }

        /// <summary>
        /// Writes the data records of an Intel HEX text into the memory
        /// </summary>
        public void LoadMemory(string hexContent)
        {
            foreach (var record in new HexFileInterpreter().InterpretContent(hexContent).Records)
            {
                record.Data.CopyTo(Memory, (record.ExtendedLinearAddress << 16) | record.Address);
            }
        }

        public void Start(string path)
        {
            _terminal = new PseudoTerminal(path);
            _running = true;
            _thread = new Thread(Run) { IsBackground = true, Name = $"FakeDevice {path}" };
            _thread.Start();
        }

        public void Stop()
        {
            _running = false;
            _thread?.Join();
            _terminal?.Dispose();
            _terminal = null;
        }

        public void Dispose() => Stop();

        private void Run()
        {
            var buffer = new byte[1024];
            while (_running)
            {
                var count = _terminal.Read(buffer, 50);
                _received.AddRange(buffer.Take(count));
                while (TryTakeFrame(out var frame))
                {
                    _terminal.Write(new[] { Ack });
                    _terminal.Write(Answer(frame));
                }
            }
        }

        /// <summary>
        /// Frame: 02 LEN MODID PID payload CRClo CRChi; bytes before an STX and frames with a bad CRC are dropped
        /// </summary>
        private bool TryTakeFrame(out byte[] frame)
        {
            frame = null;
            while (_received.Count > 0)
            {
                if (_received[0] != Stx)
                {
                    _received.RemoveAt(0);
                    continue;
                }

                if (_received.Count < 2 || _received.Count < _received[1] + 4)
                {
                    return false;
                }

                var candidate = _received.Take(_received[1] + 4).ToArray();
                if (Crc16.CalculateShort(candidate, 0, candidate.Length - 2) != candidate.ToUShortReverse(candidate.Length - 2))
                {
                    _received.RemoveAt(0);
                    continue;
                }

                _received.RemoveRange(0, candidate.Length);
                frame = candidate;
                return true;
            }

            return false;
        }

        private byte[] Answer(byte[] frame)
        {
            var modId = frame[2];
            var packetId = frame[3];
            var payload = frame.Skip(4).Take(frame[1] - 2).ToArray();
            Log?.Invoke($"MODID {modId} PID {packetId} payload {BitConverter.ToString(payload)}");
            switch (modId)
            {
                case 1:
                    return Frame(modId, packetId, Iam);
                case 2:
                    return Frame(modId, packetId, MicroController, (byte)(FirmwareBuild & 0xFF), (byte)(FirmwareBuild >> 8));
                case 3:
                    Clock = new DateTime(2000 + payload[0], payload[1], payload[2], payload[3], payload[4], payload[5]);
                    return Frame(modId, packetId);
                case 10:
                    return Frame(modId, packetId, Memory.Skip(Address(payload)).Take(payload[3]).ToArray());
                case 11:
                    payload.Skip(3).ToArray().CopyTo(Memory, Address(payload));
                    return Frame(modId, packetId);
                case 20:
                    Records.Clear();
                    return Frame(modId, packetId);
                case 21:
                    Records.Add(new HexDataRecord(payload[2], payload.ToUShortReverse(0), payload.Skip(3).ToArray()));
                    return Frame(modId, packetId);
                case 22:
                    return Frame(modId, packetId);
                case 23:
                case 253:
                    // answered after the restart, with packet id 0
                    return Frame(modId, 0);
                default:
                    return Frame(ErrorModId, packetId, modId, (byte)ErrorCode.Unknown);
            }
        }

        private static int Address(byte[] payload) => (payload[2] << 16) | payload.ToUShortReverse(0);

        private static byte[] Frame(byte modId, byte packetId, params byte[] payload)
        {
            return new DeviceCommand("Answer", modId, null, payload).CreateSendData(packetId);
        }
    }
}
