/*
 * Writes migrated backup data to the device with one queued Write command per entry. The command
 * carries the address part, and the payload is the CalculateExtendedLinearAddress byte followed by
 * the entry's bytes. Progress counts entries, not bytes.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device;
using Configurator.Progress;
using Microsoft.Extensions.Logging;

namespace Configurator.Backup
{
    public class RestoreApi
    {
        private const byte ModId = 11;
        private readonly ILogger<RestoreApi> _logger;
        private readonly IDevice _device;

        public RestoreApi(ILogger<RestoreApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Writes each entry at its address
        /// </summary>
        public async Task RestoreAsync(IMigratedBackupData data, CancellationToken ct, ProgressHandler progressHandler)
        {
            // Enumerated once into a list, so Count is known for progress and the sequence is not
            // evaluated twice.
            var entries = data.Entries.ToList();
            for (var i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var payload = new[] { entry.Address.CalculateExtendedLinearAddress() }.Concat(entry.Data).ToArray();
                await _device.SendQueuedCommandAsync(new DeviceCommand("Write", ModId, entry.Address.CalculateAddressPart(), payload), ct).ConfigureAwait(false);
                // With 4 entries this reports 25, 50, 75 and 100.
                progressHandler?.Invoke(100.0 * (i + 1) / entries.Count);
            }

            _logger.LogInformation("Wrote {count} entries", entries.Count);
        }
    }
}
