/*
 * Exposes one device object together with its matching device information.
 */
using Configurator.Device;
using Configurator.Device.Searching;

namespace Configurator.Device
{
    public interface ICurrentDevice
    {
        IDevice Device { get; }
        IDeviceInfo DeviceInfo { get; }
    }
}
