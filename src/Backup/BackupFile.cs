/*
 * Holds the bytes of a device address range and maps each device address to an array index by
 * subtracting StartAddress, both for reading or writing blocks and for writing single bytes. Save
 * and Load use one stream layout: the start address as a 4-byte uint, the length as a 4-byte int,
 * then the bytes, all little-endian through BinaryWriter and BinaryReader. Both leave the stream
 * open.
 */
using System;
using System.IO;

namespace Configurator.Backup
{
    /// <summary>
    /// The bytes of one settings range from its start address; the first byte is the configuration version
    /// </summary>
    public class BackupFile : IBackupFile
    {
        public BackupFile(uint startAddress, byte[] data)
        {
            StartAddress = startAddress;
            Data = data;
        }

        public uint StartAddress { get; }
        public byte[] Data { get; }

        public int ConfigVersion => Data[0];

        public byte[] ReadAddress(uint readAddress, ushort size)
        {
            var result = new byte[size];
            // With StartAddress 0x100, reading 2 bytes at 0x104 copies Data[4] and Data[5]; a
            // range outside Data makes Array.Copy throw.
            Array.Copy(Data, readAddress - StartAddress, result, 0, size);
            return result;
        }

        public void WriteAddress(uint address, byte[] data)
        {
            // The whole of data is copied, which is how BackupApi places each chunk's response at
            // its address.
            Array.Copy(data, 0, Data, address - StartAddress, data.Length);
        }

        public void WriteAddress(uint address, byte data)
        {
            Data[address - StartAddress] = data;
        }

        /// <summary>
        /// Writes start address, length and bytes
        /// </summary>
        public void Save(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8, true))
            {
                writer.Write(StartAddress);
                writer.Write(Data.Length);
                writer.Write(Data);
            }
        }

        public static BackupFile Load(Stream stream)
        {
            using (var reader = new BinaryReader(stream, System.Text.Encoding.UTF8, true))
            {
                var startAddress = reader.ReadUInt32();
                // ReadBytes returns fewer bytes than length when the stream ends early, so a
                // truncated file gives a shorter Data array rather than an error.
                var length = reader.ReadInt32();
                return new BackupFile(startAddress, reader.ReadBytes(length));
            }
        }
    }
}
