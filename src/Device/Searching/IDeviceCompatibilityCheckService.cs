/*
 * Checks a device through its API controller and asynchronously returns a CompatibilityResult.
 */
using System.Threading.Tasks;

namespace Configurator.Device.Searching
{
    public interface IDeviceCompatibilityCheckService
    {
        Task<CompatibilityResult> CheckDevice(IDevice device, IDeviceApiController api);
    }
}
