/*
 * Exposes migrated backup content as an enumerable of MigratedBackupData.Entry items.
 */
using System.Collections.Generic;

namespace Configurator.Backup
{
    public interface IMigratedBackupData
    {
        IEnumerable<MigratedBackupData.Entry> Entries { get; }
    }
}
