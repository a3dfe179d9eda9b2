/*
 * A read-only holder for the address and byte pairs that BackupMigration produces and RestoreApi
 * writes one entry at a time.
 */
using System.Collections.Generic;

namespace Configurator.Backup
{
    public class MigratedBackupData : IMigratedBackupData
    {
        public class Entry
        {
            public Entry(uint address, byte[] data)
            {
                Address = address;
                Data = data;
            }

            public uint Address { get; }
            public byte[] Data { get; }
        }

        public MigratedBackupData(IEnumerable<Entry> entries)
        {
            Entries = entries;
        }

        public IEnumerable<Entry> Entries { get; }
    }
}
