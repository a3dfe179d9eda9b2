using System.Collections.Generic;
using Configurator.Device.Api.Version;

namespace Configurator.Configuration
{
    /// <summary>
    /// Layout of the settings range of one configuration version, read from versions/&lt;n&gt;.json
    /// </summary>
    public class Configuration
    {
        public int Version { get; set; }
        public ConfigurationHeader Header { get; set; }
        public List<ConfigurationEntry> Entries { get; set; } = new List<ConfigurationEntry>();
    }

    public class ConfigurationHeader
    {
        public uint StartAddress { get; set; }

        /// <summary>
        /// Last address of the settings range, inclusive
        /// </summary>
        public uint EndAddress { get; set; }

        public VersionInfo.IntegratedMicroControllerType UcValid { get; set; }
        public ushort FirmwareBuildVersion { get; set; }
    }

    public class ConfigurationEntry
    {
        public string Name { get; set; }
        public uint Address { get; set; }
        public ushort Size { get; set; }
    }
}
