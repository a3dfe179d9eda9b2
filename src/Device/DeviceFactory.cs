/*
 * Builds an unopened Device for a named port. Each Device gets a new serial port, a logger from
 * the injected Func, and the reader factory.
 */
using System;
using Configurator.Device.SerialPort;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    public class DeviceFactory
    {
        private readonly Func<ILogger<Device>> _loggerFactory;
        private readonly DeviceDataReaderFactory _readerFactory;
        private readonly ISerialPortFactory _serialPortFactory;

        public DeviceFactory(Func<ILogger<Device>> loggerFactory, DeviceDataReaderFactory readerFactory, ISerialPortFactory serialPortFactory)
        {
            _loggerFactory = loggerFactory;
            _readerFactory = readerFactory;
            _serialPortFactory = serialPortFactory;
        }

        public IDevice Create(string portName) => new Device(_serialPortFactory.CreateSerialPort(portName), _loggerFactory.Invoke(), _readerFactory);
    }
}
