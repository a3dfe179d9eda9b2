/*
 * Builds a BackupProcess for the current device, with the configuration of the device and a device
 * API controller resolved at the moment Create is called.
 */
using Configurator.Configuration;
using Configurator.Device;
using Microsoft.Extensions.Logging;

namespace Configurator.Backup
{
    public class BackupProcessFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly DeviceApiControllerFactory _apiControllerFactory;
        private readonly ICurrentDevice _device;
        private readonly DeviceConfigurationLoader _deviceConfigurationLoader;

        public BackupProcessFactory(
            ILoggerFactory loggerFactory,
            DeviceApiControllerFactory apiControllerFactory,
            ICurrentDevice device,
            DeviceConfigurationLoader deviceConfigurationLoader)
        {
            _loggerFactory = loggerFactory;
            _apiControllerFactory = apiControllerFactory;
            _device = device;
            _deviceConfigurationLoader = deviceConfigurationLoader;
        }

        /// <summary>
        /// fileName is the path the new process writes the settings backup to.
        /// </summary>
        public BackupProcess Create(string fileName)
        {
            var configuration = _deviceConfigurationLoader.LoadByDeviceOrDefault(_device.DeviceInfo);
            var apiController = _apiControllerFactory.CreateApiController(_device.Device);
            return new BackupProcess(
                _loggerFactory.CreateLogger<BackupProcess>(),
                apiController,
                configuration,
                fileName);
        }
    }
}
