/*
 * Holds one data record from a hex file: its bytes, its 16-bit address, and the extended linear
 * address byte in force when it was read.
 */
namespace Configurator.Update.Firmware
{
    public class HexDataRecord
    {
        public HexDataRecord(byte extendedLinearAddress, ushort address, byte[] data)
        {
            ExtendedLinearAddress = extendedLinearAddress;
            Address = address;
            Data = data;
        }

        public byte ExtendedLinearAddress { get; }
        public ushort Address { get; }
        public byte[] Data { get; }
    }
}
