/*
 * Builds a RestoreProcess for the current device, with a device API controller resolved at the
 * moment Create is called.
 */
using Configurator.Device;
using Microsoft.Extensions.Logging;

namespace Configurator.Backup
{
    public class RestoreProcessFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly DeviceApiControllerFactory _apiControllerFactory;
        private readonly ICurrentDevice _device;
        private readonly IBackupMigration _backupMigration;

        public RestoreProcessFactory(
            ILoggerFactory loggerFactory,
            DeviceApiControllerFactory apiControllerFactory,
            ICurrentDevice device,
            IBackupMigration backupMigration)
        {
            _loggerFactory = loggerFactory;
            _apiControllerFactory = apiControllerFactory;
            _device = device;
            _backupMigration = backupMigration;
        }

        /// <summary>
        /// fileName is the backup file the new process restores.
        /// </summary>
        public RestoreProcess Create(string fileName)
        {
            var apiController = _apiControllerFactory.CreateApiController(_device.Device);
            return new RestoreProcess(
                _loggerFactory.CreateLogger<RestoreProcess>(),
                apiController,
                _backupMigration,
                fileName);
        }
    }
}
