/*
 * Device error codes numbered upward from Unknown, which is zero and so the default.
 */
namespace Configurator.Device
{
    public enum ErrorCode
    {
        Unknown = 0,
        Erase = 1,
        Write = 2,
        WriteOldDataAvailable = 3,
        WriteStartAddressMismatch = 4,
        WriteHeaderAddressMismatch = 5,
        WriteHeaderLengthMismatch = 6,
        WriteCrcInvalid = 7,
        WriteVerify = 8,
        WriteInvalidAdr = 9,
        WriteHeaderUcDoNotFit = 10,
        SwapFailed = 11,
        /// <summary>
        /// MaxErr's value of 12 equals the number of codes declared before it.
        /// </summary>
        MaxErr = 12
    }
}
