/*
 * Supplies the hex text embedded in the executing assembly as a manifest resource.
 */
using System.IO;
using System.Reflection;

namespace Configurator.Update.Firmware
{
    public class HexFileResourceContentResolver : IHexFileContentResolver
    {
        public string LoadHexFileContent()
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = "Configurator.firmware.hex";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                // A missing resource yields a null stream, which is reported as a
                // NullReferenceException with its own message.
                if (stream == null)
                {
                    throw new System.NullReferenceException("No firmware file included");
                }
                // StreamReader decodes the text as UTF-8 unless a byte order mark says otherwise.
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
