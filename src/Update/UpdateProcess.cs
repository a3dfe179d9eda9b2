/*
 * Runs a firmware update as one async sequence: it reads the device's settings range and writes it
 * to a file, flashes firmware parsed from a hex file, migrates and restores the settings, then
 * sets the device clock. Before each phase, the software-switch API puts the device into the mode
 * that phase needs. Every phase reports to the page controller's progress handler. All device
 * calls share one cancellation source, which Cancel triggers.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Backup;
using Configurator.Device;
using Configurator.Device.Api.App;
using Configurator.Progress;
using Configurator.UI;
using Configurator.Update.Firmware;
using Microsoft.Extensions.Logging;
using Configurator.Properties;
using Configurator.Configuration;

namespace Configurator.Update
{
    public class UpdateProcess : IProcess
    {
        private readonly ILogger<UpdateProcess> _logger;
        private readonly IDeviceApiController _apis;
        private readonly IHexFileLoadService _hexFileLoadService;
        private readonly IBackupMigration _migration;
        private readonly Configuration.Configuration _configuration;
        private readonly string _fileName;
        /// <summary>
        /// Shared by every device call in every phase, and Cancel is its only trigger. Once it is
        /// cancelled, every later call on this instance gets a cancelled token.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public UpdateProcess(
            ILogger<UpdateProcess> logger,
            IDeviceApiController apis,
            Configuration.Configuration configuration,
            IHexFileLoadService hexFileLoadService,
            IBackupMigration migration,
            string fileName)
        {
            _fileName = fileName;
            _logger = logger;
            _apis = apis;
            _configuration = configuration;
            _hexFileLoadService = hexFileLoadService;
            _migration = migration;
        }

        public async Task StartAsync(IProcessPageController processPageController)
        {
            var sw = Stopwatch.StartNew();

            // Backup
            processPageController.SetProcessSubText(Resources.TUT_BackupProcess_SubText);
            // An exception from any phase propagates out of StartAsync, so the later phases,
            // including the flash, do not run after a failed backup.
            var backup = await Backup(processPageController.ProgressHandler);
            // Cancel is turned off once the backup is saved, before the flash begins. Calling
            // Cancel directly still cancels the token.
            processPageController.CancelEnabled = false;

            // Update
            processPageController.SetProcessSubText(Resources.TUT_UpdateProcess_SubText);
            await Update(processPageController.ProgressHandler);

            // Restore
            processPageController.SetProcessSubText(Resources.TUT_RestoreProcess_SubText);
            // Restores from the backup object held in memory, not from the file written during the
            // backup phase.
            await Restore(processPageController.ProgressHandler, backup);
           
            // SetTime
            await _apis.TimeApi.SetTimeAsync(_cts.Token);

            _logger.LogInformation("process firmware-update done in {elapsed}", sw.Elapsed);
        }

        private async Task<BackupFile> Backup(ProgressHandler progressHandler)
        {
            var sw = Stopwatch.StartNew();
            await _apis.SoftwareSwitchApi.StartBootLoaderAsync(_cts.Token, progressHandler);
            // Reads the address range set by the device configuration header, start to end.
            var backup = await _apis.BackupApi.BackupAsync(_configuration.Header.StartAddress, _configuration.Header.EndAddress, _cts.Token, progressHandler);
            // FileMode.Create overwrites an existing file, and the file is closed before this
            // method returns, so the backup is on disk before the flash starts.
            using (var fs = new System.IO.FileStream(_fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                backup.Save(fs);
            }
            _logger.LogInformation("backup done in {elapsed}", sw.Elapsed);
            return backup;
        }

        private async Task Update(ProgressHandler progressHandler)
        {
            var sw = Stopwatch.StartNew();
            await _apis.SoftwareSwitchApi.StartSaveBootLoaderAsync(_cts.Token, progressHandler);
            // The hex file is read and parsed only after the device has switched mode, so a
            // missing or malformed file throws while the device is in that mode.
            var hexFile = _hexFileLoadService.LoadHexFile();
            await _apis.UpdateApi.UpdateAsync(hexFile, _cts.Token, progressHandler);
           
            
            _logger.LogInformation("update done in {elapsed}", sw.Elapsed);
        }

        private async Task Restore(ProgressHandler progressHandler, IBackupFile backup)
        {
            var sw = Stopwatch.StartNew();
            await _apis.SoftwareSwitchApi.StartSaveApplicationAsync(_cts.Token, progressHandler);
            // Converts the backup to the newest settings format before writing it back.
            var migrated = _migration.MigrateToNewest(backup);
            await _apis.RestoreApi.RestoreAsync(migrated, _cts.Token, progressHandler);
            _logger.LogInformation("restore done in {elapsed}", sw.Elapsed);
        }

        public void Cancel()
        {
            _cts.Cancel();
        }
    }
}
