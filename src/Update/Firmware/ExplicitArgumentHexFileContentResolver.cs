/*
 * Supplies hex file content from a path given on the command line, reading the file as ASCII text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Configurator.Update.Firmware
{
    [ExcludeFromCodeCoverage]
    internal class ExplicitArgumentHexFileContentResolver : IHexFileContentResolver
    {
        private readonly ICommandLineArgs _args;
        private readonly ILogger<ExplicitArgumentHexFileContentResolver> _logger;


        public ExplicitArgumentHexFileContentResolver(
            ICommandLineArgs args,
            ILogger<ExplicitArgumentHexFileContentResolver> logger)
        {
            _args = args;
            _logger = logger;
        }

        public string LoadHexFileContent()
        {
            // A missing path argument throws ArgumentNullException. A path to an absent file
            // throws FileNotFoundException carrying that path.
            var filePath = _args.ExplicitHexFilePath ?? throw new ArgumentNullException("_args.ExplicitHexFilePath");

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Hexfile not found", filePath);
            }
            var hexFileContent = File.ReadAllText(filePath, Encoding.ASCII);
            // Logged at warning level only after the read succeeds, so a failed read leaves no
            // entry here.
            _logger.LogWarning("Loading hex-file {hexfile}", filePath);
            return hexFileContent;
        }
    }
}
