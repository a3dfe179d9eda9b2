/*
 * Parses the command line, builds the Autofac container, applies -l and -p, and shows the main
 * window. Exit disposes the container, which closes the port of the current device.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using Autofac;
using CommandLine;
using Configurator.Device;
using Configurator.Device.Searching;
using Configurator.Progress;
using Configurator.UI;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;

namespace Configurator
{
    [ExcludeFromCodeCoverage]
    public partial class App : Application
    {
        /// <summary>
        /// Where -v writes its log
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), "Configurator.log");

        /// <summary>
        /// Stays null when argument parsing fails, because the container is only built after a
        /// successful parse; OnExit relies on this with its null check.
        /// </summary>
        private IContainer _container;

        /// <summary>
        /// The container is fully registered and built before any Resolve. The -l and -p steps run
        /// before PageService and the main window are resolved, and their two flags are passed on
        /// to PageService.Initialize.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // a bad option prints the help and ends the program
            var parsed = Parser.Default.ParseArguments<CommandLineArgs>(e.Args);
            // Parser.Default gives a result other than Parsed for any error, including a request
            // for help, and every such case exits with code 1.
            if (parsed is not Parsed<CommandLineArgs> options)
            {
                Shutdown(1);
                return;
            }

            var args = options.Value;
            var builder = new ContainerBuilder();
            builder.RegisterInstance(args).As<ICommandLineArgs>();
            builder.RegisterInstance(CreateLoggerFactory(args)).As<ILoggerFactory>();
            // Open generic registration: each ILogger<T> resolves to one shared Logger<T>, built
            // on the ILoggerFactory registered above.
            builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>)).SingleInstance();
            builder.RegisterModule<DeviceDependencyModule>();
            builder.RegisterModule<ProcessDependencyModule>();
            builder.RegisterModule<UIDependecyModule>();
            _container = builder.Build();

            // A non-empty -l value sets the culture and also becomes the skipLanguage flag for
            // PageService.
            var skipLanguage = !string.IsNullOrEmpty(args.Language);
            if (skipLanguage)
            {
                // CultureInfo throws CultureNotFoundException for a name it does not know.
                var culture = new CultureInfo(args.Language);
                // Resources.Culture drives the generated resource lookups, while the two thread
                // cultures cover formatting and UI strings on the startup thread.
                Configurator.Properties.Resources.Culture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }

            var skipDeviceSelection = !string.IsNullOrEmpty(args.Port);
            if (skipDeviceSelection)
            {
                // With -p, no search runs: the device on that port is checked and becomes the
                // current device, and its DeviceInfo is built by hand from the check result.
                var device = _container.Resolve<DeviceFactory>().Create(args.Port);
                var api = _container.Resolve<DeviceApiControllerFactory>().CreateApiController(device);
                // This is the only await in startup, so the window is shown only after the check
                // finishes.
                var result = await _container.Resolve<IDeviceCompatibilityCheckService>().CheckDevice(device, api);
                var deviceInfo = new DeviceFinder.DeviceInfo { Device = device, Api = api, Status = result.Status, Version = result.Version };
                _container.Resolve<CurrentDeviceSetter>().InitializeDevice(device, deviceInfo);
            }

            _container.Resolve<PageService>().Initialize(skipLanguage, skipDeviceSelection);
            MainWindow = _container.Resolve<UI.MainWindow.MainWindow>();
            MainWindow.Show();
        }

        private static ILoggerFactory CreateLoggerFactory(ICommandLineArgs args)
        {
            return LoggerFactory.Create(logging =>
            {
                // Without -v no provider is added, so every logger from the container writes
                // nowhere.
                if (string.IsNullOrEmpty(args.Verbosity))
                {
                    return;
                }

                // Serilog accepts every level here; the filter on the next line sets the real
                // minimum.
                var logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.File(LogFile).CreateLogger();
                // The -v value is parsed as a LogLevel name ignoring case, so "debug" gives
                // LogLevel.Debug, and an unknown name makes Enum.Parse throw. The true argument
                // hands disposal of the Serilog logger, and so of its file, to the provider.
                logging.AddSerilog(logger, true).AddFilter<SerilogLoggerProvider>(null, Enum.Parse<LogLevel>(args.Verbosity, true));
            });
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Null when startup ended early on bad arguments.
            _container?.Dispose();
            base.OnExit(e);
        }
    }
}
