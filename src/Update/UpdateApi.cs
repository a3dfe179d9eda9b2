/*
 * Flashes a hex file onto the device in three steps, each sent through the device's command queue
 * with the caller's cancellation token: erase (module id 20), one WriteRecord per record (module
 * id 21), then swap (module id 22). Progress is reported in percent through an optional handler.
 * It starts at 0 before the erase and reaches 100 after the last record. When the flash is done,
 * the number of records written is logged.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device;
using Configurator.Progress;
using Configurator.Update.Firmware;
using Microsoft.Extensions.Logging;

namespace Configurator.Update
{
    public class UpdateApi
    {
        private const byte EraseModId = 20;
        private const byte WriteRecordModId = 21;
        private const byte SwapModId = 22;
        private readonly ILogger<UpdateApi> _logger;
        private readonly IDevice _device;

        public UpdateApi(ILogger<UpdateApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Erases the firmware, writes every record of the hex file and swaps to the new firmware
        /// </summary>
        public async Task UpdateAsync(HexFile hexFile, CancellationToken ct, ProgressHandler progressHandler)
        {
            progressHandler?.Invoke(0);
            await _device.SendQueuedCommandAsync(new DeviceCommand("Erase", EraseModId), ct).ConfigureAwait(false);
            for (var i = 0; i < hexFile.Records.Count; i++)
            {
                var record = hexFile.Records[i];
                // The payload is the extended linear address byte followed by the record data, and
                // the 16-bit address travels separately. For example, address byte 2 with data DE
                // AD BE EF gives the payload 02 DE AD BE EF.
                var payload = new[] { record.ExtendedLinearAddress }.Concat(record.Data).ToArray();
                await _device.SendQueuedCommandAsync(new DeviceCommand("WriteRecord", WriteRecordModId, record.Address, payload), ct).ConfigureAwait(false);
                // With 4 records the reported values are 25, 50, 75 and 100. With no records the
                // loop never runs, so only the initial 0 is reported.
                progressHandler?.Invoke(100.0 * (i + 1) / hexFile.Records.Count);
            }

            // Swap is sent only after every record has been written.
            await _device.SendQueuedCommandAsync(new DeviceCommand("Swap", SwapModId), ct).ConfigureAwait(false);
            _logger.LogInformation("Flashed {count} records", hexFile.Records.Count);
        }
    }
}
