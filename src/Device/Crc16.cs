/*
 * Computes a 16-bit table-driven CRC over a slice of a byte array, using the reflected form of
 * polynomial 0x1021, a start value of 0xFFFF and no final XOR. The 256-entry table is built on the
 * first call and kept in a static field for all later calls.
 */
using System;
using System.Linq;
using Configurator.Utilities;

namespace Configurator.Device
{
    public static class Crc16
    {
        public static ushort CalculateShort(byte[] input, int offset, int count)
        {
            return ByteArrayExtensions.ToUShortReverse(Calculate(input, offset, count), 0);
        }
        public static byte[] Calculate(byte[] input, int offset, int count)
        {
            if (crcTable == null)
            {
                var table = new ulong[256];
                for (int i = 0; i < table.Length; i++)
                {
                    ulong data = (ulong)i;

                    // Reversing the index, shifting most-significant-bit first and then reversing
                    // back yields the entry for the reflected, least-significant-bit-first form of
                    // the polynomial.
                    data = ReverseBits(data,16);
                    for (int j = 0; j < 8; j++)
                    {
                        if ((data & 0x8000) != 0)
                        { data = (data << 1) ^ 0x1021; }
                        else
                        { data <<= 1; }
                    }

                    data = ReverseBits(data, 16);

                    table[i] = data;
                }

                crcTable = table;
            }

            ulong crc = ReverseBits(0xFFFF, 16);

            for (int i = offset; i < (offset+count); i++)
            {
                crc = crcTable[(crc ^ input[i]) & 0xff] ^ (crc >> 8);
            }

            // Only the low 16 bits are kept. The array holds all eight bytes from GetBytes in
            // little-endian order, so index 0 is the low CRC byte and index 1 the high byte.
            var crcBytes = BitConverter.GetBytes(crc & 0xFFFF);
            if (BitConverter.IsLittleEndian == false)
            {
                Array.Reverse(crcBytes);
            }
            return crcBytes;
        }

        private static ulong ReverseBits(ulong value, int valueLength)
        {
            ulong reversedValue = 0;
            for (int i = valueLength - 1; i >= 0; i--)
            {
                reversedValue |= (value & 0x01) << i;
                value >>= 1;
            }

            return reversedValue;
        }

        private static ulong[] crcTable;
    }
}
