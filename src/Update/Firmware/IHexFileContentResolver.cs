/*
 * Supplies hex file content as a single string.
 */
namespace Configurator.Update.Firmware
{
    public interface IHexFileContentResolver
    {
        string LoadHexFileContent();
    }
}
