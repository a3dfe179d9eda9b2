/*
 * Registers the device layer with Autofac. The device, API and serial port factories, the
 * configuration and the port searcher are created anew for each resolve. The compatibility
 * service, device finder, time API factory, controller factory and current-device setter are
 * shared single instances. The reader factory is registered as a lambda so that each Device can
 * build a DeviceDataReader around its own port, token and callbacks.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Configurator.Device.Api.Time;
using Configurator.Device.Api.Version;
using Configurator.Device.Api.WhoAreYou;
using Configurator.Device.Searching;
using Configurator.Device.SerialPort;
using Microsoft.Extensions.Logging;

namespace Configurator.Device
{
    [ExcludeFromCodeCoverage]
    public class DeviceDependencyModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DeviceFactory>().AsSelf().InstancePerDependency();
            builder.RegisterType<WhoAreYouApiFactory>().AsSelf().InstancePerDependency();
            builder.RegisterType<VersionApiFactory>().AsSelf().InstancePerDependency();
            builder.RegisterType<TimeApiFactory>().AsSelf().SingleInstance();
            builder.RegisterType<DeviceApiControllerFactory>().AsSelf().SingleInstance();
            
            builder.RegisterType<DeviceCompatibilityCheckService>().As<IDeviceCompatibilityCheckService>().SingleInstance();
            builder.RegisterType<DeviceConfiguration>().AsSelf().InstancePerDependency();
            builder.RegisterType<SerialPortFactory>().As<ISerialPortFactory>().InstancePerDependency();
            builder.RegisterType<WmiComPortSearcher>().As<IWmiComPortSearcher>().InstancePerDependency();
            builder.RegisterType<DeviceFinder>().As<IDeviceFinder>().SingleInstance();
            // One shared instance serves both CurrentDeviceSetter and ICurrentDevice.
            builder.RegisterType<CurrentDeviceSetter>().AsSelf().As<ICurrentDevice>().SingleInstance();
                
            //DeviceReader factory registration
            builder.Register(resolver =>
            {
                // The logger is resolved once per factory resolution and shared by every reader
                // that factory builds.
                var logger = resolver.Resolve<ILogger<DeviceDataReader>>();
                return new DeviceDataReaderFactory((port, cancellation, requestLocking, responseHandler)
                    => new DeviceDataReader(logger, port, cancellation, requestLocking, responseHandler) );
            }).As<DeviceDataReaderFactory>().InstancePerDependency();
        }
    }
}
