/*
 * Describes one command for the device and builds its framed packet. CreateSendData lays the frame
 * out as 0x02, a length byte, ModId, the packet id, the SubId bytes, the Data bytes and a two-byte
 * CRC16 over everything before it.
 */
using System;

namespace Configurator.Device
{
    public class DeviceCommand
    {
        public DeviceCommand(string title, byte modId)
        {
            ModId = modId;
            Title = title;
            SubId = null;
            Data = null;
        }

        public DeviceCommand(string title, byte modId, byte[] subId, byte[] data)
        {
            ModId = modId;
            SubId = subId;
            Data = data;
            Title = title;
        }

        public DeviceCommand(string title, byte modId, ushort subId, byte[] data)
        {
            ModId = modId;
            // The ushort sub id is stored low byte first, so 0x1234 becomes 0x34, 0x12.
            SubId = new[] { (byte)(subId & 0xFF), (byte)(subId >> 8) };
            Data = data;
            Title = title;
        }

        public DeviceCommand(string title, byte modId, ushort subId, byte[] data, int offset, int length)
        {
            ModId = modId;
            SubId = new[] { (byte)(subId & 0xFF), (byte)(subId >> 8) };
            // Copies length bytes of data starting at offset into a new array owned by the
            // command.
            Data = new byte[length];
            Title = title;
            Buffer.BlockCopy(data, offset, Data, 0, length);
        }

        public byte ModId { get; }
        public byte[] SubId { get; }
        public byte[] Data { get; }

        public string Title { get; }

        /// <summary>
        /// The length byte counts ModId, the packet id, SubId and Data, and the frame adds the
        /// start byte, the length byte and the CRC. With a 2-byte SubId and 3 data bytes, the
        /// length byte is 7 and the frame is 11 bytes.
        /// </summary>
        public byte[] CreateSendData(byte packetId)
        {
            byte dataLength = 2;
            dataLength += (byte)(SubId?.Length ?? 0);
            dataLength += (byte)(Data?.Length ?? 0);

            var data = new byte[4 + dataLength];
            var pos = 0;
            data[pos++] = 0x02;
            data[pos++] = dataLength;
            data[pos++] = ModId;
            data[pos++] = packetId;
            if (SubId != null)
            {
                foreach (var t in SubId)
                {
                    data[pos++] = t;
                }
            }

            if (Data != null)
            {
                foreach (var t in Data)
                {
                    data[pos++] = t;
                }
            }

            var crc = Crc16.Calculate(data, 0, data.Length - 2);
            data[pos++] = crc[0];
            data[pos] = crc[1];
            return data;
        }
    }
}
