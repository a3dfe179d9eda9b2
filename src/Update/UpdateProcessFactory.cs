/*
 * Builds an UpdateProcess for the current device. Create resolves the device's configuration and a
 * device API controller at the moment it is called, and passes the shared hex loader and backup
 * migration through unchanged. Each call returns a new process with its own cancellation source
 * and backup file name.
 */
using Configurator.Backup;
using Configurator.Configuration;
using Configurator.Device;
using Configurator.Update.Firmware;
using Microsoft.Extensions.Logging;

namespace Configurator.Update
{
    public class UpdateProcessFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly DeviceApiControllerFactory _apiControllerFactory;
        private readonly ICurrentDevice _device;
        private readonly DeviceConfigurationLoader _deviceConfigurationLoader;
        private readonly IHexFileLoadService _hexFileLoadService;
        private readonly IBackupMigration _backupMigration;

        public UpdateProcessFactory(
            ILoggerFactory loggerFactory,
            DeviceApiControllerFactory apiControllerFactory,
            ICurrentDevice device,
            IHexFileLoadService hexFileLoadService,
            IBackupMigration backupMigration,
            DeviceConfigurationLoader deviceConfigurationLoader)
        {
            _loggerFactory = loggerFactory;
            _apiControllerFactory = apiControllerFactory;
            _device = device;
            _hexFileLoadService = hexFileLoadService;
            _backupMigration = backupMigration;
            _deviceConfigurationLoader = deviceConfigurationLoader;
        }

        /// <summary>
        /// fileName is the path the new process writes the settings backup to before flashing.
        /// </summary>
        public UpdateProcess Create(string fileName)
        {
            // Both lookups read the current device on each call, so a process created after a
            // device change talks to the new device.
            var configuration = _deviceConfigurationLoader.LoadByDeviceOrDefault(_device.DeviceInfo);
            var apiController = _apiControllerFactory.CreateApiController(_device.Device);
            return new UpdateProcess(
                _loggerFactory.CreateLogger<UpdateProcess>(),
                apiController,
                configuration,
                _hexFileLoadService,
                _backupMigration,
                fileName);
        }
    }
}
