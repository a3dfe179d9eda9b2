/*
 * Saves the settings of the device to a file: the boot loader is started, the settings range of
 * the device's configuration is read and written to the file, then the application is started
 * again. All device calls share one cancellation source, which Cancel triggers.
 */
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device;
using Configurator.Progress;
using Configurator.UI;
using Microsoft.Extensions.Logging;
using Configurator.Properties;

namespace Configurator.Backup
{
    public class BackupProcess : IProcess
    {
        private readonly ILogger<BackupProcess> _logger;
        private readonly IDeviceApiController _apis;
        private readonly Configuration.Configuration _configuration;
        private readonly string _fileName;
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public BackupProcess(
            ILogger<BackupProcess> logger,
            IDeviceApiController apis,
            Configuration.Configuration configuration,
            string fileName)
        {
            _fileName = fileName;
            _logger = logger;
            _apis = apis;
            _configuration = configuration;
        }

        public async Task StartAsync(IProcessPageController processPageController)
        {
            var sw = Stopwatch.StartNew();
            processPageController.SetProcessSubText(Resources.TUT_BackupProcess_SubText);
            var progressHandler = processPageController.ProgressHandler;

            await _apis.SoftwareSwitchApi.StartBootLoaderAsync(_cts.Token, progressHandler);
            var backup = await _apis.BackupApi.BackupAsync(_configuration.Header.StartAddress, _configuration.Header.EndAddress, _cts.Token, progressHandler);
            using (var fs = new System.IO.FileStream(_fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                backup.Save(fs);
            }
            await _apis.SoftwareSwitchApi.StartSaveApplicationAsync(_cts.Token, progressHandler);

            _logger.LogInformation("process backup done in {elapsed}", sw.Elapsed);
        }

        public void Cancel()
        {
            _cts.Cancel();
        }
    }
}
