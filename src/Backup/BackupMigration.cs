/*
 * Moves a backup taken under any embedded configuration version onto the layout of the current
 * version, matching entries by name. Both configurations are loaded through the configuration
 * loader, and a version that cannot be loaded raises an exception. The result is a list of address
 * and data pairs, which RestoreProcess passes to RestoreApi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configurator.Configuration;
using Configurator.Configuration.versions;

namespace Configurator.Backup
{
    public class BackupMigration : IBackupMigration
    {
        private readonly IConfigurationLoader _configurationLoader;
        private readonly AvailableConfigurations _availableConfigurations;

        public BackupMigration(IConfigurationLoader configurationLoader, AvailableConfigurations availableConfigurations)
        {
            _configurationLoader = configurationLoader;
            _availableConfigurations = availableConfigurations;
        }

        /// <summary>
        /// The newest version byte at the newest start address, then each newest entry that the
        /// backup's configuration also has, read from the backup at its old address
        /// </summary>
        public MigratedBackupData MigrateToNewest(IBackupFile backup)
        {
            var oldConfiguration = Load(backup.ConfigVersion);
            var newConfiguration = Load(_availableConfigurations.CurrentVersion);

            // The first entry writes the new version number as one byte at the new header start
            // address, which keeps BackupFile's rule that the first byte is the configuration
            // version.
            var entries = new List<MigratedBackupData.Entry>
            {
                new MigratedBackupData.Entry(newConfiguration.Header.StartAddress, new[] { (byte)newConfiguration.Version })
            };
            foreach (var entry in newConfiguration.Entries)
            {
                // Entries that exist only in the new configuration are not written, and old
                // entries whose names are missing from the new one are dropped.
                var oldEntry = oldConfiguration.Entries.FirstOrDefault(x => x.Name == entry.Name);
                if (oldEntry != null)
                {
                    // Bytes are read at the old address but with the new size: an entry moved from
                    // 0x110 to 0x120 with new size 4 copies backup bytes 0x110 to 0x113 to 0x120.
                    entries.Add(new MigratedBackupData.Entry(entry.Address, backup.ReadAddress(oldEntry.Address, entry.Size)));
                }
            }

            return new MigratedBackupData(entries);
        }

        private Configuration.Configuration Load(int version)
        {
            // LoadConfiguration returns null for a version that is not embedded, for example a
            // backup whose first byte names no embedded version; this turns that null into an
            // exception.
            return _configurationLoader.LoadConfiguration(version) ?? throw new Exception($"Configuration {version} not available");
        }
    }
}
