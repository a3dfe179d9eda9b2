/*
 * Builds a controller that groups the update, backup, restore, time, software switch, who-are-you
 * and version APIs. Each API is built around the same device and gets a logger typed to its own
 * class from the shared logger factory.
 */
using Configurator.Backup;
using Configurator.Device.Api.App;
using Configurator.Device.Api.Time;
using Configurator.Device.Api.Version;
using Configurator.Device.Api.WhoAreYou;
using Configurator.Update;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    public class DeviceApiControllerFactory
    {
        private readonly ILoggerFactory _loggerFactory;

        public DeviceApiControllerFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
        }
        
        /// <summary>
        /// Each call creates a fresh set of seven API objects and caches nothing, so two calls for
        /// one device yield independent controllers.
        /// </summary>
        public IDeviceApiController CreateApiController(IDevice device)
        {
            return new DeviceApiController
            {
                UpdateApi = new UpdateApi(_loggerFactory.CreateLogger<UpdateApi>(), device),
                BackupApi = new BackupApi(_loggerFactory.CreateLogger<BackupApi>(), device),
                RestoreApi = new RestoreApi(_loggerFactory.CreateLogger<RestoreApi>(), device),
                TimeApi = new TimeApi(_loggerFactory.CreateLogger<TimeApi>(), device),
                SoftwareSwitchApi = new SoftwareSwitchApi(_loggerFactory.CreateLogger<SoftwareSwitchApi>(), device),
                WhoAreYouApi = new WhoAreYouApi(_loggerFactory.CreateLogger<WhoAreYouApi>(), device),
                VersionApi = new VersionApi(_loggerFactory.CreateLogger<VersionApi>(), device)
            };
        }

        /// <summary>
        /// Private, so outside this factory it is reached only as IDeviceApiController; its public
        /// setters are used only by the object initializer in CreateApiController.
        /// </summary>
        private class DeviceApiController : IDeviceApiController
        {
            public UpdateApi UpdateApi { get; set; }
            public BackupApi BackupApi { get; set; }
            public RestoreApi RestoreApi { get; set; }
            public TimeApi TimeApi { get; set; }
            public SoftwareSwitchApi SoftwareSwitchApi { get; set; }
            public WhoAreYouApi WhoAreYouApi { get; set; }
            public VersionApi VersionApi { get; set; }
        }
    }
}
