/*
 * Device query contract with two async calls that take a CancellationToken: WhoAreYou returns one
 * raw byte, and Version returns a VersionInfo.
 */
using Configurator.Device.Api.WhoAreYou;
using Configurator.Progress;
using Configurator.Update.Firmware;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device.Api
{
    public interface IDeviceApi
    {
        Task<byte> WhoAreYouAsync(CancellationToken ct);

        Task<Version.VersionInfo> Version(CancellationToken ct);
    }
}
