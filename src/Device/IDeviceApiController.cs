using Configurator.Backup;
using Configurator.Device.Api.App;
using Configurator.Device.Api.Time;
using Configurator.Device.Api.Version;
using Configurator.Device.Api.WhoAreYou;
using Configurator.Update;

namespace Configurator.Device
{
    public interface IDeviceApiController
    {
        /// <summary>
        /// API to update the firmware
        /// </summary>
        Update.UpdateApi UpdateApi { get; set; }

        /// <summary>
        /// API to save a backup
        /// </summary>
        Backup.BackupApi BackupApi { get; set; }

        /// <summary>
        /// API to restore a backup
        /// </summary>
        Backup.RestoreApi RestoreApi { get; set; }

        /// <summary>
        /// API to set time from PC
        /// </summary>
        TimeApi TimeApi { get; set; }

        /// <summary>
        /// API to switch the vehicle mode
        /// </summary>
        SoftwareSwitchApi SoftwareSwitchApi { get; set; }

        WhoAreYouApi WhoAreYouApi { get; }

        VersionApi VersionApi { get; }
    }
}
