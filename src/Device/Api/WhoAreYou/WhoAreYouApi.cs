/*
 * Asks one device to identify itself by sending the WhoAreYou command with module id 1 and a
 * one-second timeout. The first byte of the reply is read as an Iam value, which is logged with
 * the port and returned.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.WhoAreYou
{
    public class WhoAreYouApi
    {
        private const byte ModId = 1;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(1);
        private readonly ILogger<WhoAreYouApi> _logger;
        private readonly IDevice _device;

        public WhoAreYouApi(ILogger<WhoAreYouApi> logger, IDevice device)
        {
            _logger = logger;
            _device = device;
        }

        /// <summary>
        /// Asks the device who it is, throws a TimeoutException when it does not answer
        /// </summary>
        public async Task<Iam> WhoAreYouAsync()
        {
            var response = await _device.SendWithTimeoutAsync(new DeviceCommand("WhoAreYou", ModId), Timeout).ConfigureAwait(false);
            // Only the first data byte is used. The cast to Iam is unchecked, so any byte value
            // passes through, even one with no named member.
            var iam = (Iam)response.Data[0];
            _logger.LogDebug("Device on {port} answered WhoAreYou with {iam}", _device.Port, iam);
            return iam;
        }
    }
}
