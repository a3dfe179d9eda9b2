/*
 * Builds a SoftwareSwitchApi for any given device, giving each one the single logger injected into
 * this factory.
 */
using Microsoft.Extensions.Logging;

namespace Configurator.Device.Api.App
{
    public class DeviceSoftwareSwitchApiFactory
    {
        private readonly ILogger<SoftwareSwitchApi> _logger;

        public DeviceSoftwareSwitchApiFactory(ILogger<SoftwareSwitchApi> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Each call returns a new instance; nothing is cached or reused.
        /// </summary>
        public SoftwareSwitchApi Create(IDevice device)
        {
            return new SoftwareSwitchApi(_logger, device);
        }
    }
}
