/*
 * Backup image contract: ranged reads and writes at uint addresses, a config version, and saving
 * to a stream.
 */
using System.IO;

namespace Configurator.Backup
{
    public interface IBackupFile
    {
        int ConfigVersion { get; }

        byte[] ReadAddress(uint readAddress, ushort size);

        void WriteAddress(uint address, byte[] data);
        void WriteAddress(uint address, byte data);

        void Save(Stream stream);
    }
}
