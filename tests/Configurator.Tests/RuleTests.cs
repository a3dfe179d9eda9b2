/*
 * Unit tests for the configurator's rule-level behaviour: Intel HEX parsing, device frame handling
 * over a scripted serial port, backup save/load and migration, and choosing a configuration
 * version by firmware build. Tests that need wired services build the same container through
 * TestHost.Build, so they exercise the registrations the application uses rather than hand-built
 * objects.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Autofac;
using Configurator.Backup;
using Configurator.Configuration;
using Configurator.Device;
using Configurator.Device.Api.Version;
using Configurator.Device.SerialPort;
using Configurator.Device.Searching;
using Configurator.Update.Firmware;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Configurator.Tests
{
    public class HexFileTests
    {
        [Fact]
        public void Interpret_UsesTheExtendedAddress_StopsAtTheEndRecord_AndOptimizeDropsEmptyRecords()
        {
            // Only the two data records count; the extended-address record sets their
            // ExtendedLinearAddress, and nothing after the end record is read, so the trailing
            // text line raises no error.
            const string content = ":020000040003F7\n:02001000ABCD76\n:02001200FFFFEE\n:00000001FF\nnot a record\n";
            var interpreter = new HexFileInterpreter();

            var all = interpreter.InterpretContent(content).Records;
            // Passing true asks for the optimized result, in which the record holding only 0xFF
            // bytes is dropped and the 0xAB 0xCD record remains.
            var optimized = interpreter.InterpretContent(content, true).Records;

            Assert.Equal(2, all.Count);
            Assert.All(all, x => Assert.Equal(3, x.ExtendedLinearAddress));
            Assert.Equal(new ushort[] { 0x10, 0x12 }, all.Select(x => x.Address));
            Assert.Equal(new byte[] { 0xAB, 0xCD }, Assert.Single(optimized).Data);
        }

        [Fact]
        public void Interpret_WithoutEndRecord_Throws()
        {
            // Without an end record the interpreter throws a plain Exception rather than returning
            // the records it has read.
            Assert.Throws<Exception>(() => new HexFileInterpreter().InterpretContent(":02001000ABCD76\n"));
        }
    }

    /// <summary>
    /// Device and DeviceDataReader as the container joins them, on a port that answers each request with given bytes
    /// </summary>
    public class DeviceFrameTests
    {
        private const byte ModId = 0x30;

        private class ScriptedPort : ISerialPort
        {
            /// <summary>
            /// Maps the packet id of each request to the raw bytes the port delivers in reply.
            /// </summary>
            private readonly Func<byte, byte[]> _answer;
            /// <summary>
            /// An unbounded channel lets WriteStreamAsync queue a reply without blocking, while the
            /// device's reader awaits it in ReadStreamAsync.
            /// </summary>
            private readonly Channel<byte[]> _incoming = Channel.CreateUnbounded<byte[]>();

            public ScriptedPort(Func<byte, byte[]> answer) => _answer = answer;

            public bool IsOpen { get; private set; }
            public string PortName => "scripted";
            public void Open() => IsOpen = true;
            public void Close() => IsOpen = false;
            public void Dispose() => Close();

            public async Task<int> ReadStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // Each read returns one whole queued reply, so an ACK and its answer frames arrive
                // in a single chunk and the reader must split them itself.
                var data = await _incoming.Reader.ReadAsync(cancellationToken);
                data.CopyTo(buffer, offset);
                return data.Length;
            }

            public Task WriteStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // Only writes whose first byte is 0x02 get a reply; any other write is accepted
                // silently.
                if (buffer[offset] == 0x02)
                {
                    // ACK, then the scripted answer for the request's packet id
                    _incoming.Writer.TryWrite(new byte[] { 0x06 }.Concat(_answer(buffer[offset + 3])).ToArray());
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Answer frames are built with the same encoder as requests, so they differ from a real
        /// reply only in the chosen module id, packet id and payload.
        /// </summary>
        private static byte[] Frame(byte modId, byte packetId, params byte[] payload) => new DeviceCommand("Answer", modId, null, payload).CreateSendData(packetId);

        private static async Task<DeviceCommandResponse> SendAsync(Func<byte, byte[]> answer)
        {
            using var container = TestHost.Build(new CommandLineArgs());
            // The reader comes from the container's DeviceDataReaderFactory, so framing, CRC and
            // error handling are the production code.
            using var device = new Device.Device(new ScriptedPort(answer), container.Resolve<ILogger<Device.Device>>(), container.Resolve<DeviceDataReaderFactory>());
            device.Open();
            // The five-second limit makes a reply the reader never accepts fail the test instead
            // of hanging it.
            using var timeout = new CancellationTokenSource(5000);
            return await device.SendQueuedCommandAsync(new DeviceCommand("Request", ModId), timeout.Token);
        }

        [Fact]
        public async Task FrameWithBadCrc_IsIgnored()
        {
            var response = await SendAsync(packetId =>
            {
                var bad = Frame(ModId, packetId, 0x11, 0x12, 0x13);
                // Inverting every bit of the last byte breaks the first frame; the test passes
                // only if the reader drops it and delivers the valid frame that follows.
                bad[^1] ^= 0xFF;
                return bad.Concat(Frame(ModId, packetId, 0x21, 0x22, 0x23)).ToArray();
            });

            Assert.Equal(new byte[] { 0x21, 0x22, 0x23 }, response.Data);
        }

        [Fact]
        public async Task ErrorFrame_BecomesDeviceCommunicationError()
        {
            // A frame from module 0xFF carrying the requested module id and an ErrorCode is turned
            // into an exception carrying both values.
            var error = await Assert.ThrowsAsync<DeviceCommunicationError>(() => SendAsync(packetId => Frame(0xFF, packetId, ModId, (byte)ErrorCode.Write)));

            Assert.Equal(ModId, error.MessageId);
            Assert.Equal(ErrorCode.Write, error.ErrorCode);
        }
    }

    public class BackupTests
    {
        /// <summary>
        /// Sixty-four bytes: a version byte of 1 followed by the values 1 to 0x3F, so every offset
        /// holds a distinct value.
        /// </summary>
        private static byte[] VersionOneSettings() => new byte[] { 1 }.Concat(Enumerable.Range(1, 0x3F).Select(x => (byte)x)).ToArray();

        [Fact]
        public void SaveAndLoad_KeepAddressBytesAndVersion_OneAfterAnother()
        {
            var first = new BackupFile(0xF1000, VersionOneSettings());
            var second = new BackupFile(0x20010, new byte[] { 2, 0xAA });
            using var stream = new MemoryStream();
            first.Save(stream);
            // Both backups go into one stream, which checks that Load consumes exactly one backup
            // and leaves the stream at the next.
            second.Save(stream);
            stream.Position = 0;

            var loaded = new[] { BackupFile.Load(stream), BackupFile.Load(stream) };

            Assert.Equal((0xF1000u, 1), (loaded[0].StartAddress, loaded[0].ConfigVersion));
            Assert.Equal(first.Data, loaded[0].Data);
            Assert.Equal((0x20010u, 2), (loaded[1].StartAddress, loaded[1].ConfigVersion));
            // ReadAddress counts from the start address: 0x20011 is offset 1, the byte after the
            // version byte 2.
            Assert.Equal(new byte[] { 0xAA }, loaded[1].ReadAddress(0x20011, 1));
        }

        [Fact]
        public void Migration_LeavesOutANameTheOldVersionLacks_AndRefusesAnUnknownVersion()
        {
            using var container = TestHost.Build(new CommandLineArgs());
            var migration = container.Resolve<IBackupMigration>();
            var settings = VersionOneSettings();

            var entries = migration.MigrateToNewest(new BackupFile(0xF1000, settings)).Entries.ToList();

            // version byte, DeviceId, Language, Brightness, Schedule; AutoOff (0xF1027) is new in version 2
            Assert.Equal(new uint[] { 0xF1000, 0xF1001, 0xF1005, 0xF1006, 0xF1017 }, entries.Select(x => x.Address));
            Assert.Equal(new byte[] { 2 }, entries[0].Data);
            // The Schedule entry is taken from offset 7 of the version-1 bytes (16 bytes) but
            // placed at 0xF1017, so migration moves values by name between layouts.
            Assert.Equal(settings.Skip(7).Take(16), entries[4].Data);
            // Version 7 is unknown to the migration, which must then throw.
            settings[0] = 7;
            Assert.Throws<Exception>(() => migration.MigrateToNewest(new BackupFile(0xF1000, settings)));
        }
    }

    public class ConfigurationTests
    {
        [Fact]
        public void LoadByDevice_ChoosesTheVersionOfTheFirmwareBuild_ElseTheCurrentOne()
        {
            using var container = TestHost.Build(new CommandLineArgs());
            var loader = container.Resolve<DeviceConfigurationLoader>();

            // Build 100 of this controller selects configuration version 1, while an unmatched
            // build such as 555 falls back to the current version 2.
            Assert.Equal(1, loader.LoadByDeviceOrDefault(new DeviceFinder.DeviceInfo { Version = new VersionInfo(IntegratedMicroController.UC_ID_R5F104GL, 100) }).Version);
            Assert.Equal(2, loader.LoadByDeviceOrDefault(new DeviceFinder.DeviceInfo { Version = new VersionInfo(IntegratedMicroController.UC_ID_R5F104GL, 555) }).Version);
        }
    }
}
