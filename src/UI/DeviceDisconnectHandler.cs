/*
 * When the device disconnects, logs a warning and calls the navigator's DeviceDisconnect on the UI
 * thread.
 */
using System.Windows;
using Microsoft.Extensions.Logging;

namespace Configurator.UI
{
    public class DeviceDisconnectHandler
    {
        private readonly ILogger<DeviceDisconnectHandler> _logger;
        private readonly IMainMenuFlowNavigator _flowNavigator;

        public DeviceDisconnectHandler(IMainMenuFlowNavigator flowNavigator, ILogger<DeviceDisconnectHandler> logger)
        {
            _flowNavigator = flowNavigator;
            _logger = logger;
        }

        public void DeviceDisconnected()
        {
            _logger.LogWarning("Device disconnected! Navigate to DeviceSelection...");
          
            // Invoke runs the navigation on the UI dispatcher and blocks the caller until it
            // finishes. If there is no dispatcher, the navigation is skipped.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                _flowNavigator.DeviceDisconnect();              
            });
          
        }
    }
}
