/*
 * Runs each end-to-end job against FakeDevice instances on pseudo-terminal paths, resolving the
 * program's real services from the container that TestHost.Build creates: device search, backup,
 * restore, update, cancellation, command line parsing, language and device loss. Each test
 * instance owns one temp file from GetTempFileName, which serves as the backup output or input and
 * is deleted in Dispose. Settings are seeded into FakeDevice memory at 0xF1000 and read back from
 * there to check what a job wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using CommandLine;
using Configurator.Backup;
using Configurator.Device;
using Configurator.Device.Searching;
using Configurator.FakeDevice;
using Configurator.Update;
using Configurator.Update.Firmware;
using Xunit;
using Resources = Configurator.Properties.Resources;

namespace Configurator.Tests
{
    /// <summary>
    /// One test per job, through the program's container against the stand-in controller
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// Start and length of the settings range as placed in FakeDevice memory. The backup and
        /// restore asserts compare against exactly these 0x40 bytes.
        /// </summary>
        private const uint SettingsStart = 0xF1000;
        private const int SettingsLength = 0x40;
        private readonly string _file = Path.GetTempFileName();

        public void Dispose() => File.Delete(_file);

        /// <summary>
        /// Version 1 layout: version byte, DeviceId at 1, Language at 5, Brightness at 6, Schedule at 7
        /// </summary>
        private static byte[] VersionOneSettings()
        {
            // Bytes count up from 0x40 to 0x7F, so every offset is distinguishable after migration
            // (offset 7 holds 0x47). Byte 0 is then overwritten with the version number 1.
            var settings = Enumerable.Range(0, SettingsLength).Select(x => (byte)(x + 0x40)).ToArray();
            settings[0] = 1;
            return settings;
        }

        private static FakeDevice.FakeDevice StartFake(string path, ushort build = 200, byte uc = 1, byte[] settings = null)
        {
            var fake = new FakeDevice.FakeDevice(build, uc);
            // Copies the seeded settings into the 16 MiB memory at SettingsStart. When settings is
            // null, the memory stays all 0xFF.
            settings?.CopyTo(fake.Memory, SettingsStart);
            fake.Start(path);
            return fake;
        }

        [Fact]
        public async Task DeviceSearch_ReportsEachStandInWithItsStatus_AndTheChosenOneBecomesCurrent()
        {
            // Four ports are used: three FakeDevices that answer as valid, newer firmware and
            // other microcontroller, plus a bare PseudoTerminal that nothing answers on.
            var valid = TestHost.NewPortPath();
            var newer = TestHost.NewPortPath();
            var otherUc = TestHost.NewPortPath();
            var silent = TestHost.NewPortPath();
            using (StartFake(valid))
            using (StartFake(newer, build: 300))
            using (StartFake(otherUc, uc: 0))
            using (var silentPort = new PseudoTerminal(silent))
            using (var container = TestHost.Build(new CommandLineArgs(), valid, newer, otherUc, silent))
            {
                var finder = container.Resolve<IDeviceFinder>();
                // Keyed by port, so a repeated arrival for the same port overwrites its entry
                // instead of raising the count.
                var reported = new System.Collections.Concurrent.ConcurrentDictionary<string, (IDeviceInfo Info, DeviceStatus Status)>();
                // the status as reported on arrival; the finder keeps checking the devices afterwards
                finder.OnDeviceArrived = device => reported[device.Device.Port] = (device, device.Status);
                finder.StartSearching();
                // Only three entries are expected, because the silent port never answers
                // WhoAreYou.
                await TestHost.WaitUntil(() => reported.Count == 3);
                // WhoAreYou on the silent port has timed out by now
                await Task.Delay(1500);

                // a port that vanishes is no longer probed, once the check under way has timed out
                var buffer = new byte[256];
                // Bytes arriving on the silent port show that the finder did probe it.
                Assert.True(silentPort.Read(buffer, 1000) > 0);
                ((TestHost.PortSearcher)container.Resolve<IWmiComPortSearcher>()).Ports = new[] { valid, newer, otherUc };
                // Leaves time for a check that is already under way to hit the one-second
                // WhoAreYou timeout after the port list has shrunk.
                await Task.Delay(2000);
                // Drains everything written before the port was removed, so the next read sees
                // only new traffic.
                while (silentPort.Read(buffer, 0) > 0) { }
                Assert.Equal(0, silentPort.Read(buffer, 2000));
                await finder.StopSearching();

                Assert.Equal(3, reported.Count);
                // Default build 200 gives Valid, build 300 gives OnlyBackup, and microcontroller
                // index 0 gives InvalidUc.
                Assert.Equal(DeviceStatus.Valid, reported[valid].Status);
                Assert.Equal(DeviceStatus.OnlyBackup, reported[newer].Status);
                Assert.Equal(DeviceStatus.InvalidUc, reported[otherUc].Status);

                // DeviceSelection: the chosen one becomes current
                var chosen = reported[valid].Info;
                container.Resolve<CurrentDeviceSetter>().InitializeDevice(chosen.Device, chosen);
                var current = container.Resolve<ICurrentDevice>();
                Assert.Same(chosen.Device, current.Device);
                // 200 is the default build that StartFake passes to FakeDevice.
                Assert.Equal(200, current.DeviceInfo.Version.FirmwareBuild);
            }
        }

        [Fact]
        public async Task Backup_WritesTheSettingsRangeToTheFile()
        {
            var path = TestHost.NewPortPath();
            var settings = VersionOneSettings();
            using (var fake = StartFake(path, settings: settings))
            using (var container = TestHost.Build(new CommandLineArgs(), path))
            {
                await TestHost.ConnectAsync(container, path);
                var page = new ProcessPage();

                // The backup runs on the device that ConnectAsync made current and writes to the
                // temp file.
                await container.Resolve<BackupProcessFactory>().Create(_file).StartAsync(page);

                using var stream = File.OpenRead(_file);
                var backup = BackupFile.Load(stream);
                Assert.Equal(SettingsStart, backup.StartAddress);
                Assert.Equal(settings, backup.Data);
                // Exactly one sub text is expected, and the last progress value reported must be
                // 100.
                Assert.Single(page.SubTexts);
                Assert.Equal(100, page.Progress.Last());
            }
        }

        [Fact]
        public async Task Restore_WritesAVersionOneBackupInTheVersionTwoLayout()
        {
            var path = TestHost.NewPortPath();
            var settings = VersionOneSettings();
            // The backup file holds the version-1 settings, and FakeDevice memory starts as all
            // 0xFF, so every byte compared below must have come from the restore.
            using (var stream = File.Create(_file))
            {
                new BackupFile(SettingsStart, settings).Save(stream);
            }

            using (var fake = StartFake(path))
            using (var container = TestHost.Build(new CommandLineArgs(), path))
            {
                await TestHost.ConnectAsync(container, path);

                await container.Resolve<RestoreProcessFactory>().Create(_file).StartAsync(new ProcessPage());

                // The version byte is rewritten from 1 to 2.
                Assert.Equal(2, fake.Memory[SettingsStart]);
                // Offsets 1 to 6 (DeviceId, Language and Brightness) keep their positions.
                Assert.Equal(settings.Skip(1).Take(6), fake.Memory.Skip((int)SettingsStart + 1).Take(6));
                // Schedule moved from 0x07 to 0x17
                Assert.Equal(settings.Skip(0x07).Take(16), fake.Memory.Skip((int)SettingsStart + 0x17).Take(16));
            }
        }

        /// <summary>
        /// Starts a FakeDevice on build 100 with version-1 settings, which must report Valid, and
        /// runs the update. The container is disposed before the FakeDevice is stopped. Stop joins
        /// the device thread, so the returned object's Records, Memory and Clock no longer change
        /// while the caller asserts on them.
        /// </summary>
        private static async Task<FakeDevice.FakeDevice> UpdateAsync(CommandLineArgs args, string backupFile)
        {
            var path = TestHost.NewPortPath();
            var fake = StartFake(path, build: 100, settings: VersionOneSettings());
            using (var container = TestHost.Build(args, path))
            {
                var info = await TestHost.ConnectAsync(container, path);
                Assert.Equal(DeviceStatus.Valid, info.Status);
                await container.Resolve<UpdateProcessFactory>().Create(backupFile).StartAsync(new ProcessPage());
            }

            fake.Stop();
            return fake;
        }

        private static void AssertRecords(HexFile expected, FakeDevice.FakeDevice fake)
        {
            // Compares the count, then each pair in order by address and data, so records that
            // were dropped or reordered fail.
            Assert.Equal(expected.Records.Count, fake.Records.Count);
            foreach (var (want, got) in expected.Records.Zip(fake.Records))
            {
                Assert.Equal((want.ExtendedLinearAddress, want.Address), (got.ExtendedLinearAddress, got.Address));
                Assert.Equal(want.Data, got.Data);
            }
        }

        [Fact]
        public async Task Update_BacksUpFlashesMigratesAndSetsTheClock()
        {
            // The update writes its backup to _file before flashing, so the file must hold the
            // unmigrated version-1 settings.
            var fake = await UpdateAsync(new CommandLineArgs(), _file);

            using (var stream = File.OpenRead(_file))
            {
                Assert.Equal(VersionOneSettings(), BackupFile.Load(stream).Data);
            }
            var firmware = new HexFileInterpreter().InterpretContent(new HexFileResourceContentResolver().LoadHexFileContent());
            // The embedded firmware contains an all-0xFF record, and AssertRecords then requires
            // that record to be flashed as well, unlike the clean test below.
            Assert.Contains(firmware.Records, x => x.Data.All(b => b == 0xFF));
            AssertRecords(firmware, fake);
            Assert.Equal(2, fake.Memory[SettingsStart]);
            Assert.Equal(VersionOneSettings().Skip(0x07).Take(16), fake.Memory.Skip((int)SettingsStart + 0x17).Take(16));
            // The clock must have been set within a minute of the test's current time.
            Assert.InRange(fake.Clock.Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public async Task Update_WithCleanAndHexFile_FlashesTheGivenFileWithoutItsEmptyRecords()
        {
            var hexFile = Path.GetTempFileName();
            // The file holds an extended linear address record, a data record DE AD BE EF, an
            // all-0xFF data record and an end-of-file record. With CleanHexFile set, only the DE
            // AD BE EF record is expected to reach the device, at extended address 2, address 0.
            File.WriteAllText(hexFile, ":020000040002F8\n:04000000DEADBEEFC4\n:04000400FFFFFFFFFC\n:00000001FF\n");
            try
            {
                var fake = await UpdateAsync(new CommandLineArgs { ExplicitHexFilePath = hexFile, CleanHexFile = true }, _file);

                var record = Assert.Single(fake.Records);
                Assert.Equal((2, 0), ((int)record.ExtendedLinearAddress, (int)record.Address));
                Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, record.Data);
            }
            finally
            {
                File.Delete(hexFile);
            }
        }

        [Fact]
        public async Task Cancel_DuringABackup_EndsItWithTaskCanceledException()
        {
            var path = TestHost.NewPortPath();
            using (var fake = StartFake(path, settings: VersionOneSettings()))
            using (var container = TestHost.Build(new CommandLineArgs(), path))
            {
                await TestHost.ConnectAsync(container, path);
                var process = container.Resolve<BackupProcessFactory>().Create(_file);

                // Cancel is called on the first progress callback, so the backup is stopped while
                // it is still running.
                await Assert.ThrowsAsync<TaskCanceledException>(() => process.StartAsync(new ProcessPage(progress => process.Cancel())));
                // The file from GetTempFileName already exists and is empty, so a length of 0
                // means the backup wrote nothing to it.
                Assert.Equal(0, new FileInfo(_file).Length);
            }
        }

        [Fact]
        public void CommandLine_ParsesEveryOption_AndRefusesABadOne()
        {
            // The short options map, in order, to ExplicitHexFilePath, CleanHexFile, Language,
            // Port and Verbosity.
            var parsed = Parser.Default.ParseArguments<CommandLineArgs>(new[] { "-f", "fw.hex", "-c", "-l", "de-DE", "-p", "COM7", "-v", "Debug" });

            var args = Assert.IsType<Parsed<CommandLineArgs>>(parsed).Value;
            Assert.Equal(("fw.hex", true, "de-DE", "COM7", "Debug"), (args.ExplicitHexFilePath, args.CleanHexFile, args.Language, args.Port, args.Verbosity));
            // An option that CommandLineArgs does not define makes parsing fail and return
            // NotParsed.
            Assert.IsType<NotParsed<CommandLineArgs>>(Parser.Default.ParseArguments<CommandLineArgs>(new[] { "--baud", "9600" }));
        }

        [Fact]
        public void Language_ResourcesFollowTheChosenCulture()
        {
            // Resources.Culture is static, so it is restored in the finally block to keep other
            // tests on the original culture.
            var before = Resources.Culture;
            try
            {
                Resources.Culture = new System.Globalization.CultureInfo("de-DE");
                Assert.Equal("Fehler", Resources.TUT_Process_Error_MessageTitle);
                Resources.Culture = new System.Globalization.CultureInfo("fr-FR");
                Assert.Equal("Erreur", Resources.TUT_Process_Error_MessageTitle);
            }
            finally
            {
                Resources.Culture = before;
            }
        }

        [Fact]
        public async Task DeviceLost_ClosesTheDeviceAndClearsTheCurrentOne()
        {
            var path = TestHost.NewPortPath();
            var fake = StartFake(path);
            using (var container = TestHost.Build(new CommandLineArgs(), path))
            {
                var info = await TestHost.ConnectAsync(container, path);
                var current = container.Resolve<ICurrentDevice>();

                // Stopping the FakeDevice closes and removes its pseudo-terminal while the program
                // still holds the port open.
                fake.Stop();

                // Polls until the current device has been cleared and the lost device has been
                // closed.
                await TestHost.WaitUntil(() => current.Device == null && !info.Device.IsOpen);
                Assert.Null(current.DeviceInfo);
            }
        }
    }
}
