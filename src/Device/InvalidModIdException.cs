/*
 * Exception that carries the ResponseModId byte it is given and uses the default message.
 */
using System;

namespace Configurator.Device
{
    public class InvalidModIdException : Exception
    {
        public byte ResponseModId { get; }

        public InvalidModIdException(byte responseModId)
        {
            ResponseModId = responseModId;
        }
    }
}
