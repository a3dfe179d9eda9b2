/*
 * Sends commands to one serial device one at a time. Callers enqueue framed requests, and only one
 * request is active at any moment. The active request's frame is rewritten every 500 ms until the
 * reader reports an acknowledge. The reader, built by the injected factory in Open, runs on its
 * own task. It reaches back through RequestLocking to mark acknowledges and through
 * InterpretResponse to complete or fail the active request, after which the next queued request
 * can start. All request state is guarded by one lock object that the reader shares. Open must
 * come before sending; Close cancels every pending request, raises OnClose at most once per open
 * and closes the port.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device.Api.App;
using Configurator.Device.SerialPort;
using Configurator.Utilities;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    public class Device : IDevice
    {
        /// <summary>
        /// Interval between repeated writes of the same frame while its acknowledge has not
        /// arrived.
        /// </summary>
        private const int ResendTimoutMilliseconds = 500;
        /// <summary>
        /// Requests waiting for the active one to finish. TriggerSend drains them in order, and all
        /// of them are cancelled when the device token fires.
        /// </summary>
        private readonly ConcurrentQueue<RawDataRequest> _queuedRequests = new ConcurrentQueue<RawDataRequest>();
        private readonly ILogger<Device> _logger;
        private readonly DeviceDataReaderFactory _readerFactory;
        private readonly ISerialPort _port;
        /// <summary>
        /// Guards _activeRequest, packet id assignment and the queue handoff. The reader also takes
        /// it through RequestLocking, and so does the debounce timer callback.
        /// </summary>
        private readonly object _lockObj = new object();
        private CancellationTokenSource _cts;
        /// <summary>
        /// Device-wide token from _cts. It is linked into every request's token, so closing the
        /// device cancels them all.
        /// </summary>
        private CancellationToken _cancellation;
        /// <summary>
        /// The single request currently being written or awaiting its response; null when idle.
        /// </summary>
        private RawDataRequest _activeRequest;
        /// <summary>
        /// Next packet id to hand out. It cycles 1..255 (see SendQueuedCommandAsync), so it never
        /// holds 0.
        /// </summary>
        private byte _packetId = 1;
        /// <summary>
        /// Keeps OnClose from being raised more than once between one Open and the next.
        /// </summary>
        private bool _onCloseCalled = false;

        /// <summary>
        /// One-shot timer that delays a resend after a response with a mismatched packet id; each
        /// new mismatch replaces it.
        /// </summary>
        private Timer _debounceTimer;

        public Device(ISerialPort port, ILogger<Device> logger, DeviceDataReaderFactory readerFactory)
        {
            _logger = logger;
            _readerFactory = readerFactory;
            _port = port;
        }

        /// <summary>
        /// Closes first so that pending requests are cancelled and OnClose fires before the port
        /// object is released.
        /// </summary>
        public void Dispose()
        {
            _logger.LogTrace("Disposing port {port}", _port.PortName);
            Close();
            _port?.Dispose();
        }

        public string Port => _port.PortName;

        public bool IsOpen => _port.IsOpen;

        public void Open()
        {
            // Opening an already open port is rejected. A closed device can be reopened, and
            // reopening creates a fresh token source.
            if (_port.IsOpen)
            {
                throw new Exception("Device already open");
            }

            _onCloseCalled = false;
            _logger.LogDebug("Start opening serial port {portName}", _port.PortName);
            _cts = new CancellationTokenSource();
            _cancellation = _cts.Token;
            // When the device token is cancelled, every queued request and the active one are
            // completed as cancelled, so no caller keeps awaiting a device that will not answer.
            _cancellation.Register(() =>
            {
                //close can be called by read exception handler and therefore has to be thread-safe
                try
                {
                    lock (_lockObj)
                    {
                        while (_queuedRequests.Count > 0)
                        {
                            if (_queuedRequests.TryDequeue(out var queuedRequest))
                            {
                                queuedRequest.Completion.TrySetCanceled();
                            }
                        }

                        _activeRequest?.Completion?.TrySetCanceled();
                    }
                }
                catch (Exception)
                {
                    //just don't care
                }
            });

            _port.Open();
            // The reader gets the device token and two callbacks. RequestLocking gives access to
            // the active request under the lock, and InterpretResponse receives each complete,
            // CRC-checked response.
            var readerResult = _readerFactory?.Invoke(_port, _cancellation, RequestLocking, InterpretResponse)?.ReadAsync();
            // When the read loop ends for any reason, the device closes itself. The continuation
            // carries the device token, so it is skipped if Close has already cancelled that
            // token.
            readerResult?.ContinueWith((t) => Close(), _cancellation);
        }

        /// <summary>
        /// Runs the given action, if any, on the active request while holding the lock and returns
        /// that request. A null action just reads the request under the lock.
        /// </summary>
        private RawDataRequest RequestLocking(Action<RawDataRequest> action)
        {
            lock (_lockObj)
            {
                action?.Invoke(_activeRequest);
                return _activeRequest;
            }
        }

        public void Close()
        {
            _logger.LogTrace("Device close called for port {port}", _port.PortName);
            // Raising OnClose before cancelling lets handlers run first. Repeated Close calls do
            // not raise it again.
            CallOnClose();
            // Cancelling runs the callback registered in Open, which cancels all pending requests,
            // and ends the reader and write loops that observe this token.
            _cts?.SafeCancel();
            _cts?.Dispose();
            if (_port.IsOpen)
            {
                _port.Close();
            }

            _logger.LogWarning("Device {port} closed", _port.PortName);
        }

        /// <summary>
        /// Invokes OnClose at most once per open. A handler exception is logged and swallowed so
        /// that closing continues.
        /// </summary>
        private void CallOnClose()
        {
            if (_onCloseCalled)
            {
                return;
            }

            _onCloseCalled = true;
            try
            {
                OnClose?.Invoke(this, new EventArgs());
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Unexpected onClose handler error ");
            }
        }

        public event EventHandler OnClose;

        /// <summary>
        /// Called by the reader for each valid response frame. Under the lock it matches the frame
        /// to the active request by packet id and module id, then completes or fails that request;
        /// on success it starts the next queued one.
        /// </summary>
        private void InterpretResponse(RawDataResponse response)
        {
            lock (_lockObj)
            {
                // A response that arrives after its request was cleared or cancelled is dropped,
                // and the slot is cleared.
                if (_activeRequest == null || _activeRequest.CancellationToken.IsCancellationRequested)
                {
                    _logger.LogWarning("Active request null or cancelled");

                    _activeRequest = null;
                    return;
                }

                // A restart package skips the packet id check and falls through to the module id
                // check below.
                if (IsValidRestartPackage(response))
                {
                    _logger.LogWarning("Received device restart package response with id {responseId}", response.Id);
                }
                else if (response.Id != _activeRequest.Id)
                {
                    // A mismatched packet id does not fail the request; a resend is scheduled 400
                    // ms later instead. Each further mismatch disposes the pending timer and
                    // starts a new one, so with mismatched frames at 0, 300 and 600 ms the resend
                    // happens once, at 1000 ms.
                    _logger.LogError("Invalid package id {responseId} received for request {requestId}", response.Id, _activeRequest.Id);

                    //Start debouncing. Workaround for restarting device
                    if (_debounceTimer != null)
                    {
                        _logger.LogWarning("Start debouncing command resending. Wait for old device buffer garbage");
                        _debounceTimer.Dispose();
                    }

                    // A period of zero makes the timer fire once. The callback disposes the timer
                    // and resends under the lock; cancellation during shutdown is ignored, and any
                    // other error closes the device.
                    _debounceTimer = new Timer((t) => {
                        try
                        {
                            _debounceTimer.Dispose();
                            lock (_lockObj)
                            {
                                ResendCurrentRequest();
                            }
                        }
                        catch (TaskCanceledException)
                        {
                            //do nothing here - the application shutdown is in progress
                        }
                        catch (Exception)
                        {
                            Close();
                        }
                    }, null, TimeSpan.FromMilliseconds(400), TimeSpan.Zero);

                    return;
                }
                else
                {
                    // A matching packet id cancels any pending resend.
                    _debounceTimer?.Dispose();
                }

				//no restart command -> verify correct sender package
                if (response.ModId != _activeRequest.Command.ModId)
                {
                    // Module id 0xFF marks an error reply, whose data is wrapped in
                    // DeviceCommunicationError. Any other mismatch fails the request with
                    // InvalidModIdException. Either way the request slot is freed.
                    if (response.ModId == 0xFF)
                    {
                        _logger.LogError("Error received for request {request}", response);
                        _activeRequest.Completion.TrySetException(new DeviceCommunicationError(response.Data));
                    }
                    else
                    {
                        _logger.LogCritical("Invalid modId {responseModId:X2} ({responseModId}) received for active request modId {activeRequestModId:X2} ({activeRequestModId})"
                            , response.ModId, response.ModId
                            , _activeRequest.Command.ModId, _activeRequest.Command.ModId);

                        //invalid requests are handled in the readers method HandleStx
                        _activeRequest.Completion.SetException(new InvalidModIdException(response.ModId));
                    }

                    _activeRequest = null;
                    return;
                }

                _logger.LogInformation("Response interpreted");

				//valid response
                _activeRequest.Completion.SetResult(response);
                _activeRequest = null;
                // The next queued request starts only after this one completes, which keeps at
                // most one request in flight.
                TriggerSend();
            }
        }

        /// <summary>
        /// Response id 0 never matches a request id, since those cycle 1..255. It counts as a
        /// restart package only while the active command targets the boot loader or save switch
        /// module.
        /// </summary>
        private bool IsValidRestartPackage(RawDataResponse response) => response.Id == 0x00 && (_activeRequest.Command.ModId == SoftwareSwitchApi.BootLoaderModId 
                                                                                                || _activeRequest.Command.ModId == SoftwareSwitchApi.SaveSwitchModId);

        /// <summary>
        /// Queues a command and waits for its response. The request's token links the caller's
        /// token with the device token, so either one cancels it and the returned task ends as
        /// cancelled.
        /// </summary>
        public async Task<DeviceCommandResponse> SendQueuedCommandAsync(DeviceCommand command, CancellationToken ct)
        {
            var completion = new TaskCompletionSource<RawDataResponse>();
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct, _cancellation);
            lock (_lockObj)
            {
                //prepare request
                var packetId = _packetId;
                // Ids wrap from 255 back to 1. With _packetId at 0xFF, this request takes 255, the
                // field drops to 0, and the increment leaves 1.
                if (_packetId == 0xFF)
                {
                    _packetId = 0;
                }
                _packetId++;

                var data = command.CreateSendData(packetId);
                var request = new RawDataRequest(packetId, completion, data, command, cts.Token);
                // On cancellation the awaiting task is cancelled, and if this request is the
                // active one the slot is freed. A cancelled request still in the queue is skipped
                // later by TriggerSend.
                cts.Token.Register(() =>
                {
                    completion.SetCanceled();
                    lock (_lockObj)
                    {
                        //only remove current request for better handling or concurrency
                        if (_activeRequest == null)
                        {
                            return;
                        }

                        if (_activeRequest == request)
                        {
                            _logger.LogWarning("Request cancelled");
                            _activeRequest = null; //ugly fix, but a working one
                        }
                    }
                });

                _queuedRequests.Enqueue(request);

                _logger.LogTrace("New request {title} enqueued at position {pos} for device {device}. Trigger new send task", command.Title, _queuedRequests.Count, this);

                // Starts sending at once if no request is active; otherwise the request waits for
                // the current one to finish.
                TriggerSend();
            }

            try
            {
                var responseData = await completion.Task.ConfigureAwait(true);
                return CreateCommandResponse(responseData);
            }
            finally
            {
                // The linked token source is released once the response or the cancellation has
                // arrived.
                cts.Dispose();
            }
        }

        /// <summary>
        /// Makes the next queued request active, but only when no request is active.
        /// SendQueuedCommandAsync calls it, and so does InterpretResponse after a success.
        /// </summary>
        private void TriggerSend()
        {
            lock (_lockObj)
            {
                if (_activeRequest != null)
                {
                    return; //no need to trigger send, because of already running send thread
                }

                RawDataRequest request;
                // Cancelled requests are discarded here, and the device token is checked on each
                // pass.
                do
                {
                    _cancellation.ThrowIfCanceledOrDisposed();
                    if (!_queuedRequests.TryDequeue(out request))
                    {
                        return;
                    }
                } while (request.CancellationToken.IsCanceled());

                _activeRequest = request;
                // SendRequestAsync runs synchronously up to its first incomplete await while this
                // thread still holds the lock.
                _activeRequest.SendTask = SendRequestAsync(_activeRequest);
            }
        }

        /// <summary>
        /// Called from the debounce timer. It restarts the write loop for the active request unless
        /// there is none or the request was cancelled.
        /// </summary>
        private void ResendCurrentRequest()
        {
            lock (_lockObj)
            {
                if (_activeRequest == null)
                {
                    return;
                }
                _cancellation.ThrowIfCanceledOrDisposed();
                if (_activeRequest.CancellationToken.IsCanceled())
                {
                    return;
                }

                // Clearing the flag makes the write loop repeat until a new acknowledge arrives.
                _activeRequest.Acknowledged = false;
                _activeRequest.SendTask = SendRequestAsync(_activeRequest);
            }
        }

        /// <summary>
        /// Writes the frame, waits ResendTimoutMilliseconds and repeats until the reader's
        /// HandleACK sets Acknowledged or the request is cancelled. An acknowledge that arrives
        /// during the wait ends the loop only after the delay.
        /// </summary>
        private async Task SendRequestAsync(RawDataRequest req)
        {
            if (_cancellation.IsCancellationRequested)
            {
                return;
            }

            while (!req.Acknowledged)
            {
                _cancellation.ThrowIfCanceledOrDisposed();
                if (req.CancellationToken.IsCancellationRequested)
                {
                    break;
                }

                await _port.WriteStreamAsync(req.Data, 0, req.Data.Length, _cancellation).ConfigureAwait(false);

                if (_logger.IsEnabled(LogLevel.Trace))
                {
                    _logger.LogTrace("Sending new data: {data} Id: {id}", req.Data, req.Id);
                }

                await Task.Delay(TimeSpan.FromMilliseconds(ResendTimoutMilliseconds), _cancellation).ConfigureAwait(false);
            }
        }

        public override string ToString() => $"Port: {_port?.PortName ?? "NOT CONNECTED"}";

        /// <summary>
        /// Data is passed only when the response Length is at least one. A frame with length byte 1
        /// gives Length 0 and a null Data.
        /// </summary>
        private static DeviceCommandResponse CreateCommandResponse(RawDataResponse response)
        {
            byte[] data = null;
            if (response.Length >= 1)
            {
                data = response.Data;
            }

            return new DeviceCommandResponse(response.ModId, data);
        }
    }
}
