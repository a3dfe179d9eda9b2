/*
 * Creates an ISerialPort for a given port name.
 */
namespace Configurator.Device.SerialPort
{
    public interface ISerialPortFactory
    {
        ISerialPort CreateSerialPort(string portName);
    }
}
