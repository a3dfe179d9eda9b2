/*
 * Lists the embedded configuration version numbers by scanning resource names once, at
 * construction. Each name with the versions prefix and the .json suffix yields the number between
 * them, and the list is sorted ascending.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Configurator.Configuration.versions
{
    /// <summary>
    /// The configuration versions embedded as Configurator.Configuration.versions.&lt;n&gt;.json
    /// </summary>
    public class AvailableConfigurations
    {
        internal const string ResourcePrefix = "Configurator.Configuration.versions.";
        private const string ResourceSuffix = ".json";

        public AvailableConfigurations()
        {
            Versions = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                .Where(x => x.StartsWith(ResourcePrefix) && x.EndsWith(ResourceSuffix))
                .Select(x => int.Parse(x.Substring(ResourcePrefix.Length, x.Length - ResourcePrefix.Length - ResourceSuffix.Length)))
                .OrderBy(x => x)
                .ToList();
        }

        /// <summary>
        /// Sorted ascending, so Last gives the highest number for CurrentVersion; with no embedded
        /// versions, Last throws.
        /// </summary>
        public IReadOnlyList<int> Versions { get; }

        /// <summary>
        /// The highest shipped version
        /// </summary>
        public int CurrentVersion => Versions.Last();
    }
}
