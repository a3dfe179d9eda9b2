/*
 * Parses Intel HEX text line by line into data records. Type-04 records set the extended linear
 * address, and the end record stops parsing. Content without an end record throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Configurator.Update.Firmware
{
    public class HexFileInterpreter
    {
        private const int ModeExtendedAddress = 4;
        private const int ModeData = 0;
        private const int ModeEnd = 1;   

        public HexFile InterpretContent(string fileContent, bool optimize = false)
        {
            List<string> lines = new List<string>();
            using (var textReader = new StringReader(fileContent))
            {
                string line;
                while ((line = textReader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            var records = new List<HexDataRecord>();
            byte currentExtendedLinearAddress = 0;
            foreach (var l in lines)
            {
                var byteCount = Convert.ToByte(l.Substring(1, 2), 16);
                var address = Convert.ToUInt16(l.Substring(3,4), 16);
                var mode = Convert.ToUInt16(l.Substring(7, 2), 16);
                // Fixed positions follow the Intel HEX layout: colon, count, address, type, data,
                // then a two-character checksum. For example, ':0300100001FF02EB' gives address
                // 0x0010, type 0 and data 01 FF 02. A line shorter than 11 characters, a blank one
                // included, makes Substring throw.
                var dataLine = l.Substring(9, l.Length -2 - 9);
                var data = Enumerable.Range(0, dataLine.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(dataLine.Substring(x, 2), 16)).ToArray();
                var checksum = Convert.ToUInt16(l.Substring(l.Length - 2, 2), 16);
                switch (mode)
                {
                    case ModeExtendedAddress:
                        // Only the low byte of the two-byte upper address is kept, so
                        // ':020000040001F9' sets it to 1.
                        currentExtendedLinearAddress = data[1];
                        break;
                    case ModeData:
                        if(optimize)
                        {
                            // With optimize set, records made only of 0xFF bytes are dropped. An
                            // empty data record counts as all 0xFF and is dropped too.
                            if(data.All(x => x == 0xff))
                            {
                                break;
                            }
                        }
                        records.Add(new HexDataRecord(currentExtendedLinearAddress, address, data));
                        break;                    
                    case ModeEnd:
                        // Returns at once, so lines after the end record are never read.
                        return new HexFile(records);
                    default:
                        // All other record types are skipped.
                        break;
                }
            }

            throw new Exception("File without end record");
        }
    }
}
