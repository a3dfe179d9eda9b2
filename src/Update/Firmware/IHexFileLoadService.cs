/*
 * Returns a loaded HexFile from a call that takes no arguments.
 */
namespace Configurator.Update.Firmware
{
    public interface IHexFileLoadService
    {
        HexFile LoadHexFile();
    }
}
