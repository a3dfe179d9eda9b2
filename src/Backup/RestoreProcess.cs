/*
 * Writes the settings of a backup file to the device: the file is read, the application is
 * started, the backup is migrated to the newest configuration and written. All device calls share
 * one cancellation source, which Cancel triggers.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device;
using Configurator.Progress;
using Configurator.UI;
using Microsoft.Extensions.Logging;
using Configurator.Properties;

namespace Configurator.Backup
{
    /// <summary>
    /// The file is loaded before any device command, so a missing or unreadable file fails before
    /// the device is switched. Migration comes after the switch to the application and before the
    /// write.
    /// </summary>
    public class RestoreProcess : IProcess
    {
        private readonly ILogger<RestoreProcess> _logger;
        private readonly IDeviceApiController _apis;
        private readonly IBackupMigration _migration;
        private readonly string _fileName;
        /// <summary>
        /// Shared by the switch and the restore call; file loading and migration between them are
        /// not cancellable.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public RestoreProcess(
            ILogger<RestoreProcess> logger,
            IDeviceApiController apis,
            IBackupMigration migration,
            string fileName)
        {
            _fileName = fileName;
            _logger = logger;
            _apis = apis;
            _migration = migration;
        }

        public async Task StartAsync(IProcessPageController processPageController)
        {
            var sw = Stopwatch.StartNew();
            processPageController.SetProcessSubText(Resources.TUT_RestoreProcess_SubText);
            var progressHandler = processPageController.ProgressHandler;

            BackupFile backup;
            // FileShare.Read lets other readers open the file at the same time; the stream is
            // closed again before the device is touched.
            using (var fs = new System.IO.FileStream(_fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                backup = BackupFile.Load(fs);
            }
            await _apis.SoftwareSwitchApi.StartSaveApplicationAsync(_cts.Token, progressHandler);
            // This throws when the backup's version byte or the current version has no embedded
            // configuration, and by then the device has already been switched to its application.
            var migrated = _migration.MigrateToNewest(backup);
            await _apis.RestoreApi.RestoreAsync(migrated, _cts.Token, progressHandler);

            _logger.LogInformation("process restore done in {elapsed}", sw.Elapsed);
        }

        /// <summary>
        /// Returns at once; the running StartAsync only sees the request through the token passed
        /// to the device calls.
        /// </summary>
        public void Cancel()
        {
            _cts.Cancel();
        }
    }
}
