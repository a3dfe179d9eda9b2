/*
 * Asks the device for its version with a one-second timeout and builds a VersionInfo from the
 * reply. The first data byte is the micro controller type, and the two bytes read by
 * ToUShortReverse from index 1 are the firmware build.
 */
using System;
using System.Threading.Tasks;
using Configurator.Utilities;
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.Version
{
    public class VersionApi
    {
        private const byte ModId = 2;
        /// <summary>
        /// A port where nothing answers makes GetVersionAsync throw TimeoutException after this one
        /// second.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(1);
        private readonly ILogger<VersionApi> _logger;
        private readonly IDevice _device;

        public VersionApi(ILogger<VersionApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Reads micro controller and firmware build, throws a TimeoutException when the device does not answer
        /// </summary>
        public async Task<VersionInfo> GetVersionAsync()
        {
            var response = await _device.SendWithTimeoutAsync(new DeviceCommand("Version", ModId), Timeout).ConfigureAwait(false);
            var version = new VersionInfo((IntegratedMicroController)response.Data[0], response.Data.ToUShortReverse(1));
            _logger.LogDebug("Device on {port} has version {version}", _device.Port, version);
            return version;
        }
    }
}
