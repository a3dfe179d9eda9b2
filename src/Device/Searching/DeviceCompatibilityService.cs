/*
 * Decides whether the device on a serial port is a usable H6H2 and how its firmware relates to the
 * current configuration. CheckDevice loads the configuration for the current version, opens the
 * device if needed, asks it to identify itself and, for an H6H2, reads its version info. Each
 * outcome is packed into a CompatibilityResult whose Status tells the caller whether to keep or
 * drop the port.
 */
using System;
using System.Threading.Tasks;
using Configurator.Configuration.versions;
using Configurator.Device.Api.Version;
using Microsoft.Extensions.Logging;

#nullable enable
namespace Configurator.Device.Searching
{
    public class DeviceCompatibilityCheckService : IDeviceCompatibilityCheckService
    {
        private readonly ILogger<DeviceCompatibilityCheckService> _logger;
        private readonly IConfigurationLoader _configurationLoader;
        private readonly AvailableConfigurations _availableConfigurations;

        public DeviceCompatibilityCheckService(ILogger<DeviceCompatibilityCheckService> logger, IConfigurationLoader configurationLoader, AvailableConfigurations availableConfigurations)
        {
            _logger = logger;
            _configurationLoader = configurationLoader;
            _availableConfigurations = availableConfigurations;
        }

        public async Task<CompatibilityResult?> CheckDevice(IDevice device, IDeviceApiController api)
        {
            // The configuration is loaded before the port is touched; if it is missing, the method
            // throws to the caller instead of returning a result.
            var config = _configurationLoader.LoadConfiguration(_availableConfigurations.CurrentVersion) ?? throw new Exception("Configuration not available ");

            try
            {
                if (!device.IsOpen)
                    device.Open();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Cannot connect to port {port}", device.Port);
                // A port that cannot be opened is reported as Invalid with no version info, and
                // nothing is disposed here.
                return new CompatibilityResult(DeviceStatus.Invalid);
            }

            try
            {
                var whoAreYouResponse = await api.WhoAreYouApi.WhoAreYouAsync();
                if (whoAreYouResponse == Api.WhoAreYou.Iam.H6H2)
                {
                    // check if we have the right firmware
                    var info = await api.VersionApi.GetVersionAsync();
                    // UcValid acts as a flag mask. The result is InvalidUc when the controller
                    // bits the device reports share no bit with the mask, even if its firmware
                    // build would otherwise pass.
                    if ((info.IntegratedMicroController & config.Header.UcValid) == VersionInfo.IntegratedMicroControllerType.None)
                    {
                        return new CompatibilityResult(info, DeviceStatus.InvalidUc);
                    }

                    // A build of 0xffff skips the newer-firmware comparison and falls through to
                    // Valid.
                    if (info.FirmwareBuild != 0xffff)
                    {
                        // Example: a device build of 120 against a configured 115 gives
                        // OnlyBackup, while 115 or 110 gives Valid.
                        if (info.FirmwareBuild > config.Header.FirmwareBuildVersion)
                        {
                            return new CompatibilityResult(info, DeviceStatus.OnlyBackup);
                        }
                    }

                    return new CompatibilityResult(info, DeviceStatus.Valid);
                }

                // Only an unrecognised identity disposes the device here. Timeouts and other
                // errors leave the device as it is and also end in Invalid.
                device.Dispose();
                _logger.LogError("Unknown device identifier response for WhoAreYou on port {port}", device.Port);
            }
            catch (TimeoutException)
            {
                _logger.LogDebug("Device not responding on WhoAreYou on port {port}", device.Port);
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Device communication error when calling WhoAreYou on port {port}", device.Port);
            }

            return new CompatibilityResult(DeviceStatus.Invalid);
        }
    }

    /// <summary>
    /// Carries the check outcome. Version is null when the check ended before the version query.
    /// </summary>
    public class CompatibilityResult
    {
        public CompatibilityResult(DeviceStatus status)
        {
            Status = status;
            Version = null;
        }

        public CompatibilityResult(VersionInfo? version, DeviceStatus status)
        {
            Version = version;
            Status = status;
        }

        public VersionInfo? Version { get; }
        public DeviceStatus Status { get; }
    }
}
