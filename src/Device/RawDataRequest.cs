/*
 * Holds one queued command's state, shared by Device and the reader: packet id, framed bytes, the
 * completion that answers the caller, and its cancellation token. The reader sets Acknowledged and
 * a resend clears it; SendTask holds the latest write loop.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Device
{
    public class RawDataRequest
    {
        public RawDataRequest(int id, TaskCompletionSource<RawDataResponse> completion, byte[] data, DeviceCommand command, CancellationToken cancellationToken)
        {
            Completion = completion;
            Data = data;
            Command = command;
            CancellationToken = cancellationToken;
            Id = id;
        }

        public TaskCompletionSource<RawDataResponse> Completion { get; }
        public byte[] Data { get; }
        public DeviceCommand Command { get; }
        public Task SendTask { get; set; }
        public bool Acknowledged { get; set; }
        public CancellationToken CancellationToken { get; }
        public int Id { get; }
    }
}
