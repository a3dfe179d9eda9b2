/*
 * Creates a VersionApi for a device, passing along the logger that this factory received when it
 * was constructed.
 */
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.Version
{
    public class VersionApiFactory
    {
        private ILogger<VersionApi> _logger;

        public VersionApiFactory(ILogger<VersionApi> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Every call builds a separate instance.
        /// </summary>
        public VersionApi Create(IDevice device)
        {
            return new VersionApi(_logger, device);
        }
    }
}
