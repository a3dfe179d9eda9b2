/*
 * Reads configuration layouts from JSON resources embedded in the assembly and picks the one whose
 * firmware build matches a device. The version numbers come from AvailableConfigurations, which
 * scans the same resource names.
 */
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using Configurator.Configuration.versions;
using Configurator.Device.Searching;

namespace Configurator.Configuration
{
    public class DeviceConfigurationLoader : IConfigurationLoader
    {
        /// <summary>
        /// Lets enum fields such as UcValid be written as names in the JSON; it is static so every
        /// load reuses it.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } };
        private readonly AvailableConfigurations _availableConfigurations;

        public DeviceConfigurationLoader(AvailableConfigurations availableConfigurations)
        {
            _availableConfigurations = availableConfigurations;
        }

        /// <returns>null when the version is not shipped</returns>
        public Configuration LoadConfiguration(int version)
        {
            // The resource name is the prefix, the number and .json, so version 3 reads
            // Configurator.Configuration.versions.3.json.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{AvailableConfigurations.ResourcePrefix}{version}.json"))
            {
                return stream == null ? null : JsonSerializer.Deserialize<Configuration>(stream, Options);
            }
        }

        /// <summary>
        /// The configuration made for the firmware build of the device, else the current one
        /// </summary>
        public Configuration LoadByDeviceOrDefault(IDeviceInfo deviceInfo)
        {
            // Versions are tried in ascending order and the first equal FirmwareBuildVersion wins.
            // Without device info or a version, the right side is null, no version matches, and
            // the current version is used.
            return _availableConfigurations.Versions
                       .Select(LoadConfiguration)
                       .FirstOrDefault(x => x.Header.FirmwareBuildVersion == deviceInfo?.Version?.FirmwareBuild)
                   ?? LoadConfiguration(_availableConfigurations.CurrentVersion);
        }
    }
}
