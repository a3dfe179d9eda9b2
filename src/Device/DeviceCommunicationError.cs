/*
 * Exception for an error response from the device, where byte 0 is read as the request's message
 * id and byte 1 as its ErrorCode.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Configurator.Device
{
    [ExcludeFromCodeCoverage]
    public class DeviceCommunicationError : Exception
    {
        public byte[] ResponseData { get; }
        
        /// <summary>
        /// responseData needs at least two bytes; with fewer, building the message throws
        /// IndexOutOfRangeException.
        /// </summary>
        public DeviceCommunicationError(byte[] responseData)
            : base($"Error {(ErrorCode) responseData[1]} occurred in request {responseData[0]:X2}")
        {
            ResponseData = responseData;
        }

        public byte MessageId => ResponseData[0];
        public ErrorCode ErrorCode => (ErrorCode) ResponseData[1];

    }
}
