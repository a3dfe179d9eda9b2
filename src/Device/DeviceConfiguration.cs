/*
 * Holds the device baud rate, which defaults to 1000000.
 */
namespace Configurator.Device
{
    public class DeviceConfiguration
    {
        public int BaudRate { get; set; } = 1000000;
    }
}
