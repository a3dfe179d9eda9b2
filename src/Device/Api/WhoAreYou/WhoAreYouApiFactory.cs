/*
 * Builds a separate WhoAreYouApi for each device it is given, and every instance shares the single
 * logger passed to this factory.
 */
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.WhoAreYou
{
    public class WhoAreYouApiFactory
    {
        private ILogger<WhoAreYouApi> _logger;

        public WhoAreYouApiFactory(ILogger<WhoAreYouApi> logger)
        {
            _logger = logger;
        }

        public WhoAreYouApi Create(IDevice device)
        {
            return new WhoAreYouApi(_logger, device);
        }
    }
}
