/*
 * Holds a device's microcontroller and firmware build. The controller's enum index is turned into
 * a single flag bit, so the value can be matched against a combination of
 * IntegratedMicroControllerType flags.
 */
using System;

namespace Configurator.Device.Api.Version
{
    public class VersionInfo
    {
        /// <summary>
        /// One bit per IntegratedMicroController value below UNKNOWN
        /// </summary>
        [Flags]
        public enum IntegratedMicroControllerType
        {
            None = 0,
            UC_ID_R5F100GL = 1,
            UC_ID_R5F104GL = 2,
            UC_ID_R5F104GK = 4,
            UC_ID_R5F104GJ = 8
        }

        public VersionInfo(Version.IntegratedMicroController integratedMicroController, ushort firmwareBuild)
        {
            // Index n becomes bit 1 << n, so an index of 2 gives 4. UNKNOWN and any value above it
            // give None, which matches no accepted controller.
            IntegratedMicroController = integratedMicroController < Version.IntegratedMicroController.UNKNOWN
                ? (IntegratedMicroControllerType)(1 << (int)integratedMicroController)
                : IntegratedMicroControllerType.None;
            FirmwareBuild = firmwareBuild;
        }

        public IntegratedMicroControllerType IntegratedMicroController { get; }

        /// <summary>
        /// 0xFFFF: no firmware build
        /// </summary>
        public ushort FirmwareBuild { get; }

        /// <summary>
        /// Because the enum has the Flags attribute, a single bit prints as its member name, for
        /// example "UC_ID_R5F104GL build 200", and zero prints as "None".
        /// </summary>
        public override string ToString() => $"{IntegratedMicroController} build {FirmwareBuild}";
    }
}
