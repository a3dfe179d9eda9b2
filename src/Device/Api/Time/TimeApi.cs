/*
 * Sets the device clock from DateTime.Now with one queued SetTime command. Its six data bytes are
 * the year minus 2000, the month, the day, the hour, the minute and the second.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.Time
{
    public class TimeApi
    {
        private const byte ModId = 3;
        private readonly ILogger<TimeApi> _logger;
        private readonly IDevice _device;

        public TimeApi(ILogger<TimeApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Sets the device clock to the local time of the PC
        /// </summary>
        public async Task SetTimeAsync(CancellationToken ct)
        {
            var now = DateTime.Now;
            // The year is sent as an offset from 2000 cast to a byte, so it fits only for years
            // 2000 to 2255.
            var data = new[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second };
            await _device.SendQueuedCommandAsync(new DeviceCommand("SetTime", ModId, null, data), ct).ConfigureAwait(false);
            _logger.LogInformation("Device time set to {time}", now);
        }
    }
}
