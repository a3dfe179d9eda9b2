using System.Collections.Generic;

namespace Configurator.Utilities
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Reads two bytes at offset as ushort, low byte first
        /// </summary>
        public static ushort ToUShortReverse(this IList<byte> data, int offset)
        {
            return (ushort)(data[offset] | (data[offset + 1] << 8));
        }
    }
}
