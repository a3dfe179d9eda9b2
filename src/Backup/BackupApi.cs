/*
 * Reads a device's settings range into a BackupFile by sending queued Read commands for at most 64
 * bytes each. Each command carries the address part, the extended linear address and the byte
 * count, and each response is copied into the backup at its chunk address. Progress is reported
 * after every chunk as the percentage of bytes read so far.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device;
using Configurator.Progress;
using Microsoft.Extensions.Logging;

namespace Configurator.Backup
{
    public class BackupApi
    {
        private const byte ModId = 10;
        private const int ChunkSize = 64;
        private readonly ILogger<BackupApi> _logger;
        private readonly IDevice _device;

        public BackupApi(ILogger<BackupApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Reads the range from startAddress to endAddress (inclusive) in chunks
        /// </summary>
        public async Task<BackupFile> BackupAsync(uint startAddress, uint endAddress, CancellationToken ct, ProgressHandler progressHandler)
        {
            var backup = new BackupFile(startAddress, new byte[endAddress - startAddress + 1]);
            for (var address = startAddress; address <= endAddress; address += ChunkSize)
            {
                // The last chunk can be shorter: for the range 0x100 to 0x14F (80 bytes), the loop
                // reads 64 bytes at 0x100, then 0x14F - 0x140 + 1 = 16 bytes at 0x140.
                var count = (byte)Math.Min(ChunkSize, endAddress - address + 1);
                var command = new DeviceCommand("Read", ModId, address.CalculateAddressPart(), new[] { address.CalculateExtendedLinearAddress(), count });
                var response = await _device.SendQueuedCommandAsync(command, ct).ConfigureAwait(false);
                backup.WriteAddress(address, response.Data);
                // With that 80-byte range this reports 100 * 64 / 80 = 80 after the first chunk
                // and 100 after the second.
                progressHandler?.Invoke(100.0 * (address + count - startAddress) / backup.Data.Length);
            }

            _logger.LogInformation("Read {length} bytes from {address:X6}", backup.Data.Length, startAddress);
            return backup;
        }
    }
}
