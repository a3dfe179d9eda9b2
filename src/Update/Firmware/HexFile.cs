/*
 * Wraps the data records parsed from a hex file, kept in file order.
 */
using System.Collections.Generic;

namespace Configurator.Update.Firmware
{
    public class HexFile
    {
        public List<HexDataRecord> Records { get; }

        public HexFile(List<HexDataRecord> records)
        {
            Records = records;
        }
    }
}
