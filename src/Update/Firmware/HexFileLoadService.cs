/*
 * Loads firmware by asking the injected content resolver for hex text and handing that text to the
 * interpreter. The command-line CleanHexFile flag decides whether records of only 0xFF bytes are
 * dropped. The resolver supplied alone decides where the text comes from.
 */
using System;

namespace Configurator.Update.Firmware
{
    public class HexFileLoadService : IHexFileLoadService
    {
        private readonly IHexFileContentResolver _hexFileContentResolver;
        private readonly HexFileInterpreter _hexFileInterpreter;
        private readonly ICommandLineArgs _commandLineArgs;

        public HexFileLoadService(IHexFileContentResolver hexFileContentResolver, HexFileInterpreter hexFileInterpreter, ICommandLineArgs commandLineArgs)
        {
            _hexFileContentResolver = hexFileContentResolver ?? throw new ArgumentNullException(nameof(hexFileContentResolver));
            _hexFileInterpreter = hexFileInterpreter ?? throw new ArgumentNullException(nameof(hexFileInterpreter));
            _commandLineArgs = commandLineArgs;
        }

        public HexFile LoadHexFile()
        {
            var fileContent = _hexFileContentResolver.LoadHexFileContent();
            return _hexFileInterpreter.InterpretContent(fileContent, _commandLineArgs.CleanHexFile);
        }
    }
}
