/*
 * Holds one CRC-checked response frame as the reader parsed it: packet id, module id, payload,
 * computed CRC, and the frame's length value minus one.
 */
namespace Configurator.Device
{
    public class RawDataResponse
    {
        public RawDataResponse(byte id, byte length, byte modId, byte[] data, ushort crc)
        {
            Length = length;
            ModId = modId;
            Data = data;
            Crc = crc;
            Id = id;
        }

        public byte Id { get; }

        public byte Length { get; }

        public byte ModId { get; }

        public byte[] Data { get; }

        public ushort Crc { get; }
    }
}
