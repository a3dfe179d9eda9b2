using System;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device.Api
{
    internal static class DeviceTimeoutExtensions
    {
        /// <summary>
        /// Sends a command that takes no token and throws a TimeoutException when the device does
        /// not answer in time
        /// </summary>
        public static async Task<DeviceCommandResponse> SendWithTimeoutAsync(this IDevice device, DeviceCommand command, TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource(timeout))
            {
                try
                {
                    return await device.SendQueuedCommandAsync(command, cts.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException) when (cts.IsCancellationRequested)
                {
                    throw new TimeoutException($"{command.Title} not answered within {timeout.TotalMilliseconds} ms");
                }
            }
        }
    }
}
