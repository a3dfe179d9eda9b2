/*
 * Pairs a device with its VersionInfo and a DeviceStatus, whose zero and default value is Invalid.
 */
using Autofac.Core;
using Configurator.Device.Api.Version;

namespace Configurator.Device.Searching
{
    public enum DeviceStatus
    {
        Invalid = 0,
        Valid = 1,
        InvalidUc = 2,
        OnlyBackup = 3
    }

    public interface IDeviceInfo
    {
        IDevice Device { get; }
        VersionInfo Version { get; }
        DeviceStatus Status { get; }
    }
}
