using System;
using Configurator.Device.SerialPort;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    public class DeviceFactory
    {
        private readonly Func<ILogger<Device>> _loggerFactory;
        private readonly DeviceDataReaderFactory _readerDeviceDataReaderFactory;
        private readonly ISerialPortFactory _serialPortFactory;

        public DeviceFactory(Func<ILogger<Device>> loggerFactory, DeviceDataReaderFactory readerDeviceDataReaderFactory, ISerialPortFactory serialPortFactory)
        {
            _loggerFactory = loggerFactory;
            _readerDeviceDataReaderFactory = readerDeviceDataReaderFactory;
            _serialPortFactory = serialPortFactory;
        }

        public IDevice Create(string portName) => new Device(_serialPortFactory.CreateSerialPort(portName), _loggerFactory.Invoke(), _readerDeviceDataReaderFactory);
    }
}
