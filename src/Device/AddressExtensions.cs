namespace Configurator.Device
{
    public static class AddressExtensions
    {
        /// <summary>
        /// Returns the 16 LSB of the address
        /// </summary>
        public static ushort CalculateAddressPart(this uint address)
        {
            return (ushort)(address & 0xFFFF);
        }
        
        /// <summary>
        /// Returns bits 16 to 23 of the address
        /// </summary>
        public static byte CalculateExtendedLinearAddress(this uint address)
        {
            return (byte)((address & 0xFF0000) >> 16);
        }
    }
}
