/*
 * Command-line options parsed by the CommandLine library, all optional: a hex file override,
 * logging verbosity, language, a port to start on, and hex cleaning.
 */
using CommandLine;

namespace Configurator
{
    public interface ICommandLineArgs
    {
        /// <summary>
        /// Each Option attribute binds a short flag such as -f and a long flag such as --hex-file
        /// to the property.
        /// </summary>
        [Option(shortName: 'f', longName: "hex-file", Required = false, HelpText = "Path to hex file, will overrule resource in GUI")]
        string ExplicitHexFilePath { get; set; }

        [Option(shortName: 'v', longName: "verbose", Required = false, HelpText = "Enable logging to file")]
        string Verbosity { get; set; }

        [Option(shortName: 'l', longName: "language", Required = false, HelpText = "GUI language in format fr-FR, en-US")]
        string Language { get; set; }

        [Option(shortName: 'p', longName: "port", Required = false, HelpText = "If port is known, GUI starts directly")]
        string Port { get; set; }

        [Option(shortName: 'c', longName: "cleanHex", Required = false, HelpText = "Remove all parity bytes from hex file while preparing patching")]
        bool CleanHexFile { get; set; }
    }
}
