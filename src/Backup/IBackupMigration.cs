/*
 * Turns a backup file into MigratedBackupData targeting the newest configuration version.
 */
namespace Configurator.Backup
{
    public interface IBackupMigration
    {
        MigratedBackupData MigrateToNewest(IBackupFile backup);
    }
}
