/*
 * Creates a TimeApi for a device, passing along the logger that this factory received when it was
 * constructed.
 */
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.Time
{
    public class TimeApiFactory
    {
        private ILogger<TimeApi> _logger;

        public TimeApiFactory(ILogger<TimeApi> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Every call builds a separate instance.
        /// </summary>
        public TimeApi Create(IDevice device)
        {
            return new TimeApi(_logger, device);
        }
    }
}
