/*
 * Returns the Configuration that matches a given integer version number.
 */
namespace Configurator.Configuration.versions
{
    public interface IConfigurationLoader
    {
        Configuration LoadConfiguration(int version);
    }
}
