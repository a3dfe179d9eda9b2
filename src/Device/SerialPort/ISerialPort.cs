/*
 * Disposable serial port contract: open and close a named port, with cancellable async reads and
 * writes over buffer slices, where each read yields an int count.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device.SerialPort
{
    public interface ISerialPort : IDisposable
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        string PortName { get; }

        Task<int> ReadStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);

        Task WriteStreamAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken);
    }
}
