/*
 * Reads the device's serial stream on its own task and splits it into frames. Received bytes
 * collect in a list, and the first byte picks a handler: 0x06 for an acknowledge, 0x02 for a
 * response frame; any other byte is dropped. Acknowledges and responses are tied to the device's
 * active request through the RequestLockHandler. Each valid response gets an acknowledge written
 * back and is then passed to the response handler. The loop ends on cancellation, on a zero-length
 * read or on an error, which completes the task ReadAsync returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device.SerialPort;
using Configurator.Utilities;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    // Passed to lambdas so that parameter names are informative
    public delegate RawDataRequest RequestLockHandler(Action<RawDataRequest> lockedAction);

    /// <summary>
    /// Builds a reader for an opened port; Device passes in its token and its two callbacks.
    /// </summary>
    public delegate IDeviceDataReader DeviceDataReaderFactory(ISerialPort port, CancellationToken cancellation, RequestLockHandler requestLocking, Action<RawDataResponse> responseHandler);

    public interface IDeviceDataReader
    {
        Task ReadAsync();
    }

    public class DeviceDataReader : IDeviceDataReader
    {
        /// <summary>
        /// Outcome of a handler: bytes consumed, drop the first byte and resync, or stop parsing
        /// until more bytes arrive.
        /// </summary>
        private enum BufferReadResponses
        {
            ContinueValidBuffer,
            ContinueInvalidBuffer,
            WaitForNewData
        }

        private readonly ILogger<DeviceDataReader> _logger;
        private readonly ISerialPort _port;
        private readonly CancellationToken _cancellation;
        private readonly RequestLockHandler _requestLocking;
        private readonly Action<RawDataResponse> _responseHandler;
        /// <summary>
        /// Maps a frame's first byte to its parser.
        /// </summary>
        private readonly Dictionary<byte, Func<List<byte>, Task<BufferReadResponses>>> _bufferHandler;

        public DeviceDataReader(ILogger<DeviceDataReader> logger, ISerialPort port, CancellationToken cancellation, RequestLockHandler requestLocking, Action<RawDataResponse> responseHandler)
        {
            _logger = logger;
            _port = port;
            _cancellation = cancellation;
            _requestLocking = requestLocking;
            _responseHandler = responseHandler;

            _bufferHandler = new Dictionary<byte, Func<List<byte>, Task<BufferReadResponses>>>()
            {
                {0x06, HandleACK},
                {0x02, HandleSTX}
            };
        }

        /// <summary>
        /// Appends each read to readData and parses until the list is empty or a handler needs more
        /// bytes. Partial frames carry over to the next read.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("CodeQuality", "IDE1006:Naming Styles", Justification = "Task has Async suffix")]
        public async Task ReadAsync()
        {
            var readData = new List<byte>();
            var buffer = new byte[1024];
            try
            {
                while (true)
                {
                    _cancellation.ThrowIfCanceledOrDisposed();
                    var readLength = await _port.ReadStreamAsync(buffer, 0, buffer.Length, _cancellation);
                    _cancellation.ThrowIfCanceledOrDisposed();
                    // A zero-byte read ends the loop, with a critical log only while the port
                    // still reports open.
                    if (readLength == 0)
                    {
                        if (_port?.IsOpen != true)
                        {
                            return;
                        }

                        _logger.LogCritical("Read thread aborted with read length 0");
                        return;
                    }

                    for (var i = 0; i < readLength; i++)
                    {
                        readData.Add(buffer[i]);
                    }

                    if (_logger.IsEnabled(LogLevel.Trace))
                    {
                        var data = BitConverter.ToString(buffer, 0, readLength);
                        _logger.LogTrace("Data received: {data} length: {length}", data, readLength);
                    }

                    // Handlers remove what they consume. On ContinueInvalidBuffer the first byte
                    // is removed here, so parsing retries from the next byte.
                    while (readData.Count > 0)
                    {
                        _cancellation.ThrowIfCanceledOrDisposed();
                        if (_bufferHandler.TryGetValue(readData[0], out var bufferHandler))
                        {
                            var handlerResponse = await bufferHandler.Invoke(readData);

                            if (handlerResponse == BufferReadResponses.WaitForNewData)
                            {
                                break;
                            }

                            if (handlerResponse == BufferReadResponses.ContinueValidBuffer)
                            {
                                continue;
                            }

                            if (handlerResponse == BufferReadResponses.ContinueInvalidBuffer)
                            {
                                readData.RemoveAt(0);
                                continue;
                            }
                        }

                        // No handler matches this first byte, so it is discarded and the next byte
                        // is examined.
                        _logger.LogWarning("Removing invalid received byte {byte} from receive queue", readData[0]);
                        readData.RemoveAt(0);
                    }
                }
            }
            catch (TaskCanceledException)
            {
                //nothing shit happens => exit
            }
            catch (Exception e)
            {
                // Errors after the port has closed are not logged.
                if (_port?.IsOpen != true)
                {
                    return;
                }

                _logger.LogCritical(e, "Read thread aborted");
            }
            finally
            {
                _logger.LogWarning("Exit read thread");
            }
        }

        /// <summary>
        /// Marks the active request acknowledged under the device lock, which stops its write loop.
        /// Only the single ACK byte is removed.
        /// </summary>
        private Task<BufferReadResponses> HandleACK(List<byte> readData)
        {
            _requestLocking.Invoke(
                (request) =>
                {
                    if ( request != null)
                    {
                        if (_logger.IsEnabled(LogLevel.Trace))
                        {
                            _logger.LogTrace("Acknowledge received for request {commandTitle} ({requestId})", request.Command.Title, request.Id);
                        }

                        request.Acknowledged = true;
                    }
                    else
                    {
                        _logger.LogCritical("Acknowledge received for unknown request");
                    }
                }
            );

            readData.RemoveAt(0);
            return Task.FromResult(BufferReadResponses.ContinueValidBuffer);
        }

        /// <summary>
        ///     Cases:
        ///     1. Request received - process normal
        ///     2. Request received but no request is waiting -> acknowledge and log critical
        ///     3. parts of a request received -> wait for more data
        /// </summary>
        /// <param name="readData">received buffer</param>
        /// <returns>parsing successfull</returns>
        private async Task<BufferReadResponses> HandleSTX(List<byte> readData)
        {
            // Reads the active request under the lock without changing it.
            var request = _requestLocking.Invoke(null);
            // At least six bytes must be buffered before the header is examined.
            if (readData.Count <= 5)
            {
                _logger.LogTrace("incomplete response received, waiting for data");
                return BufferReadResponses.WaitForNewData;
            }

            // A frame that arrives with no active request is still acknowledged, then skipped from
            // its start byte.
            if (request == null)
            {
                _logger.LogCritical("response received for unknown request");
                await SendACK();
                return BufferReadResponses.ContinueInvalidBuffer;
            }

            // A response that comes before the request's acknowledge is not acknowledged back, and
            // it is skipped byte by byte.
            if (!request.Acknowledged)
            {
                _logger.LogCritical("Response received for not acknowledged request {id}", request.Id);
                return BufferReadResponses.ContinueInvalidBuffer;
            }

            // Byte 1 is the length value, and the whole frame is that value plus 4: start byte,
            // length byte and two CRC bytes. A length value of 3 means a 7-byte frame: start,
            // length, module id, packet id, one data byte and the CRC.
            var commandLengthValue = readData[1];
            var commandLength = commandLengthValue + 4;
            if (commandLengthValue < 1)
            {
                _logger.LogTrace("received invalid response with data length {length} for request {requestId}", commandLengthValue, request.Id);
                return BufferReadResponses.ContinueInvalidBuffer;
            }

            if (readData.Count < commandLength)
            {
                return BufferReadResponses.WaitForNewData;
            }

            // The CRC covers every frame byte before the last two.
            var dataForCrc = readData
                .Where((x,b) => b < commandLength-2)
                .ToArray();

            var crc = Crc16.CalculateShort(dataForCrc, 0, dataForCrc.Length);
            // A CRC mismatch drops only the start byte, so a real frame later in the buffer can
            // still be found.
            if (crc != readData.ToUShortReverse(commandLength - 2))
            {
                _logger.LogWarning("Invalid CRC checksum {checksum} for received response {responseData}", crc, dataForCrc);
                return BufferReadResponses.ContinueInvalidBuffer;
            }

            await SendACK();

            // The payload is bytes 4 through commandLength-3; bytes 2 and 3 hold the module id and
            // the packet id.
            var responseData = readData
                .Where((x,b) => b > 3 && b < commandLength-2)
                .ToArray();

            if (!request.Acknowledged)
            {
                _logger.LogCritical("Interpret response for not acknowledged request {id}", request.Id);
            }

            if (_logger.IsEnabled(LogLevel.Trace))
            {
                _logger.LogTrace("Received new valid response {data}", responseData);
            }

            // The stored Length is the length value minus one.
            var response = new RawDataResponse(readData[3], (byte)(commandLengthValue - 1), readData[2], responseData, crc);
            _responseHandler?.Invoke(response);

            // Removes exactly commandLength bytes, the whole frame.
            readData.RemoveRange(0, dataForCrc.Length + 2);
            return BufferReadResponses.ContinueValidBuffer;
        }

        /// <summary>
        /// Writes a single 0x06 byte, then busy-waits about 4 ms, blocking the reader before it
        /// parses more input.
        /// </summary>
        private async Task SendACK()
        {
            await _port.WriteStreamAsync(new byte[] { 0x06 }, 0, 1, _cancellation).ConfigureAwait(false);
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.ElapsedMilliseconds < 4)
            {
                Thread.SpinWait(1000);
            }
        }
    }
}
