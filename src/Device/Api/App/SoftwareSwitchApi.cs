/*
 * Restarts the device into its boot loader or its application. Every switch goes through one
 * private helper, which sends a single queued command and reports 0 percent before it and 100
 * after it. The plain boot loader command uses its own module id and has no data. The two save
 * switch commands share one module id and differ only in a one-byte target, 1 for the boot loader
 * and 2 for the application.
 */
using System.Threading;
using System.Threading.Tasks;
using Configurator.Progress;
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.App
{
    public class SoftwareSwitchApi
    {
        internal const byte BootLoaderModId = 23;
        internal const byte SaveSwitchModId = 253;
        private const byte SaveBootLoaderTarget = 1;
        private const byte SaveApplicationTarget = 2;
        private readonly ILogger<SoftwareSwitchApi> _logger;
        private readonly IDevice _device;

        public SoftwareSwitchApi(ILogger<SoftwareSwitchApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Restarts the device into its boot loader
        /// </summary>
        public Task StartBootLoaderAsync(CancellationToken ct, ProgressHandler progressHandler)
        {
            return SwitchAsync(new DeviceCommand("StartBootLoader", BootLoaderModId), ct, progressHandler);
        }

        /// <summary>
        /// Restarts the device into the boot loader that can replace the application
        /// </summary>
        public Task StartSaveBootLoaderAsync(CancellationToken ct, ProgressHandler progressHandler)
        {
            // There is no address part; the command carries only the target byte.
            return SwitchAsync(new DeviceCommand("StartSaveBootLoader", SaveSwitchModId, null, new[] { SaveBootLoaderTarget }), ct, progressHandler);
        }

        /// <summary>
        /// Restarts the device into its application
        /// </summary>
        public Task StartSaveApplicationAsync(CancellationToken ct, ProgressHandler progressHandler)
        {
            return SwitchAsync(new DeviceCommand("StartSaveApplication", SaveSwitchModId, null, new[] { SaveApplicationTarget }), ct, progressHandler);
        }

        /// <summary>
        /// There is no progress in between, so the bar jumps from 0 to 100 once the device answers.
        /// A failed or cancelled send throws before the log line and the 100 report.
        /// </summary>
        private async Task SwitchAsync(DeviceCommand command, CancellationToken ct, ProgressHandler progressHandler)
        {
            progressHandler?.Invoke(0);
            // the device answers with its restart package
            await _device.SendQueuedCommandAsync(command, ct).ConfigureAwait(false);
            _logger.LogInformation("{command} done on {port}", command.Title, _device.Port);
            progressHandler?.Invoke(100);
        }
    }
}
