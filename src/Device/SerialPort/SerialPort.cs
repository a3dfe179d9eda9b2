/*
 * Wraps System.IO.Ports.SerialPort behind ISerialPort and builds ports with the configured baud
 * rate, 8 data bits, no parity and one stop bit. The factory only constructs the port. Open must
 * be called before BaseStream or the async read and write members are used, and those members pass
 * straight through to the port's base stream.
 */
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device.SerialPort
{
    public class SerialPortAbstraction : ISerialPort
    {
        private readonly System.IO.Ports.SerialPort _port;

        public SerialPortAbstraction(System.IO.Ports.SerialPort port)
        {
            _port = port;
        }

        public void Open() => _port.Open();

        public void Close() => _port.Close();

        public Stream BaseStream => _port.BaseStream;
        public bool IsOpen => _port.IsOpen;
        public string PortName => _port.PortName;

        public Task<int> ReadStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return _port.BaseStream.ReadAsync(buffer, offset, count, cancellationToken);
        }

        public Task WriteStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            return _port.BaseStream.WriteAsync(buffer, offset, count, cancellationToken);
        }

        /// <summary>
        /// Disposing the wrapper disposes the underlying port, which also closes it if it is open.
        /// </summary>
        public void Dispose() => _port.Dispose();
    }

    public class SerialPortFactory : ISerialPortFactory
    {
        private readonly DeviceConfiguration _deviceConfiguration;

        public SerialPortFactory(DeviceConfiguration deviceConfiguration)
        {
            _deviceConfiguration = deviceConfiguration;
        }

        /// <summary>
        /// Each call returns a new, unopened port, with the baud rate read from the configuration
        /// at call time.
        /// </summary>
        public ISerialPort CreateSerialPort(string portName)
        {
            
            return new SerialPortAbstraction(new System.IO.Ports.SerialPort(portName)
            {
                BaudRate = _deviceConfiguration.BaudRate,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One
            });
        }
    }
}
