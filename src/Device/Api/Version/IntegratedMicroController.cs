/*
 * Byte-sized microcontroller model IDs, where UNKNOWN follows the four named models.
 */
namespace Configurator.Device.Api.Version
{
    public enum IntegratedMicroController : byte
    {
        UC_ID_R5F100GL = 0,
        UC_ID_R5F104GL = 1,
        UC_ID_R5F104GK = 2,
        UC_ID_R5F104GJ = 3,
        UNKNOWN = 4
    }
}
