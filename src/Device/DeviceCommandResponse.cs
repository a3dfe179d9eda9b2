/*
 * Carries a device reply's module id and payload to callers. Data is null when built with the
 * id-only constructor.
 */
namespace Configurator.Device
{
    public class DeviceCommandResponse
    {
        public DeviceCommandResponse(byte modId)
        {
            ModId = modId;
            Data = null;
        }

        public DeviceCommandResponse(byte modId, byte[] data)
        {
            ModId = modId;
            Data = data;
        }

        public byte ModId { get; }
        public byte[] Data { get; }
    }
}
