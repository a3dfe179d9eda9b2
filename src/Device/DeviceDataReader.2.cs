using Configurator.Device.SerialPort;
using Configurator.Utilities;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device
{
    // Passed to lambdas so that parameter names are informative
    public delegate RawDataRequest RequestLockHandler(Action<RawDataRequest> lockedAction);

    public delegate IDeviceDataReader DeviceDataReaderFactory(ISerialPort port, CancellationToken cancellation, RequestLockHandler requestLocking, Action<RawDataResponse> responseHandler);

    public interface IDeviceDataReader
    {
        Task ReadAsync();
    }
}
