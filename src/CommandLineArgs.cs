namespace Configurator
{
    /// <summary>
    /// Filled by CommandLineParser through the options of ICommandLineArgs
    /// </summary>
    public class CommandLineArgs : ICommandLineArgs
    {
        public string ExplicitHexFilePath { get; set; }
        public string Verbosity { get; set; }
        public string Language { get; set; }
        public string Port { get; set; }
        public bool CleanHexFile { get; set; }
    }
}
