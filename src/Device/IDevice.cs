/*
 * Disposable contract for a port-bound device: open it, close it with an OnClose event, and send
 * queued async commands; the assembly attribute exposes internals to Configurator.FakeDevice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
[assembly: InternalsVisibleTo("Configurator.FakeDevice")]

namespace Configurator.Device
{
    public interface IDevice : IDisposable
    {
        string Port { get; }
        bool IsOpen { get; }

        void Open();
        void Close();
        event EventHandler OnClose;

        Task<DeviceCommandResponse> SendQueuedCommandAsync(DeviceCommand command, CancellationToken ct);
    }
}
