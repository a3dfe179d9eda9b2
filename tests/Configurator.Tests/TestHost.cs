using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Configurator.Device;
using Configurator.Device.Searching;
using Configurator.Progress;
using Configurator.UI;
using Microsoft.Extensions.Logging;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configurator.Tests
{
    /// <summary>
    /// The container as App builds it, without the UI module, and stand-ins for what cannot run here
    /// </summary>
    public static class TestHost
    {
        /// <summary>
        /// A fresh GUID per call gives each test its own port path in the temp directory.
        /// </summary>
        public static string NewPortPath() => Path.Combine(Path.GetTempPath(), $"ttyH6H2-{Guid.NewGuid():N}");

        public static IContainer Build(CommandLineArgs args, params string[] ports)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(args).As<ICommandLineArgs>();
            // A logger factory with no providers, so log calls are accepted and discarded.
            builder.RegisterInstance(LoggerFactory.Create(logging => { })).As<ILoggerFactory>();
            // Single instance per closed type: every consumer of ILogger<T> for the same T shares
            // one logger.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
            builder.RegisterModule<DeviceDependencyModule>();
            builder.RegisterModule<ProcessDependencyModule>();
            // stand-ins: WMI, and the page service's part of the UI module
            builder.RegisterInstance(new PortSearcher(ports)).As<IWmiComPortSearcher>();
            builder.RegisterType<DeviceDisconnectHandler>().AsSelf().SingleInstance();
            builder.RegisterInstance(new FlowNavigator()).As<IMainMenuFlowNavigator>();
            return builder.Build();
        }

        /// <summary>
        /// Checks the device on the port and makes it current, as App does with -p
        /// </summary>
        public static async Task<IDeviceInfo> ConnectAsync(IContainer container, string port)
        {
            // The steps run in order: the API controller needs the device, the compatibility check
            // needs both, and the device is made current only with the check's status and version.
            var device = container.Resolve<DeviceFactory>().Create(port);
            var api = container.Resolve<DeviceApiControllerFactory>().CreateApiController(device);
            var result = await container.Resolve<IDeviceCompatibilityCheckService>().CheckDevice(device, api);
            var info = new DeviceFinder.DeviceInfo { Device = device, Api = api, Status = result.Status, Version = result.Version };
            container.Resolve<CurrentDeviceSetter>().InitializeDevice(device, info);
            return info;
        }

        public static async Task WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            // The condition is checked before any delay, so one already true returns at once;
            // otherwise it is polled every 20 ms, about 500 times for the default 10 seconds.
            while (!condition())
            {
                // Fails the test through an assertion once the deadline has passed.
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(20);
            }
        }

        public class PortSearcher : IWmiComPortSearcher
        {
            public PortSearcher(string[] ports) => Ports = ports;

            /// <summary>
            /// The ports found; a test replaces them to let a port vanish
            /// </summary>
            public string[] Ports { get; set; }

            /// <summary>
            /// Ignores pid and vid and copies the current Ports, so a replaced array shows up on
            /// the next search.
            /// </summary>
            public List<string> SearchForDeviceAndVendor(string pid, string vid) => Ports.ToList();
        }

        /// <summary>
        /// Every navigation call does nothing, so flows that navigate complete without a UI.
        /// </summary>
        private class FlowNavigator : IMainMenuFlowNavigator
        {
            public void ChangeDevice() { }
            public void DeviceDisconnect() { }
            public void ChangeLanguage() { }
            public Task NextAsync() => Task.CompletedTask;
            public Task PreviousAsync() => Task.CompletedTask;
            public void StartBackupFlow() { }
            public void StartRecoverFlow() { }
            public void StartUpdateFlow() { }
        }
    }

    /// <summary>
    /// The Process page's part: records sub texts and progress
    /// </summary>
    public class ProcessPage : IProcessPageController
    {
        public ProcessPage(Action<double> onProgress = null)
        {
            // Progress reported through the handler is recorded and then passed to the optional
            // callback.
            ProgressHandler = percentage =>
            {
                Progress.Add(percentage);
                onProgress?.Invoke(percentage);
            };
        }

        public List<string> SubTexts { get; } = new List<string>();
        public List<double> Progress { get; } = new List<double>();
        public bool CancelEnabled { get; set; } = true;
        /// <summary>
        /// Unlike ProgressHandler, SetProgress only records and never calls the callback.
        /// </summary>
        public void SetProgress(double zeroToHundred) => Progress.Add(zeroToHundred);
        public void SetProcessSubText(string subText) => SubTexts.Add(subText);
        public ProgressHandler ProgressHandler { get; }
    }
}
