/*
 * Autofac module that registers the process layer as single instances: the current-process holder,
 * the backup, restore and update process factories, configuration loading and backup migration,
 * and the firmware hex file pipeline. Which hex content resolver is used depends on the command
 * line. Every registration here is SingleInstance, so all resolves of a type share one object for
 * the life of the container.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Configurator.Backup;
using Configurator.Configuration;
using Configurator.Configuration.versions;
using Configurator.Update;
using Configurator.Update.Firmware;

namespace Configurator.Progress
{
    /// <summary>
    /// The processes, their factories and what they resolve; everything below the UI
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ProcessDependencyModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One CurrentProcessSetter instance serves both as itself and as ICurrentProcess, so
            // whatever is set through the setter is what every ICurrentProcess reader sees.
            builder.RegisterType<CurrentProcessSetter>().AsSelf().As<ICurrentProcess>().SingleInstance();
            builder.RegisterType<BackupProcessFactory>().AsSelf().SingleInstance();
            builder.RegisterType<RestoreProcessFactory>().AsSelf().SingleInstance();
            builder.RegisterType<UpdateProcessFactory>().AsSelf().SingleInstance();

            builder.RegisterType<AvailableConfigurations>().AsSelf().SingleInstance();
            // Resolving the loader as itself or as IConfigurationLoader returns the same object.
            builder.RegisterType<DeviceConfigurationLoader>().AsSelf().As<IConfigurationLoader>().SingleInstance();
            builder.RegisterType<BackupMigration>().As<IBackupMigration>().SingleInstance();

            builder.RegisterType<HexFileInterpreter>().AsSelf().SingleInstance();
            builder.RegisterType<HexFileLoadService>().As<IHexFileLoadService>().SingleInstance();
            builder.RegisterType<HexFileResourceContentResolver>().AsSelf().SingleInstance();
            // Both resolvers are registered as themselves so that the factory below can resolve
            // either one. Because that factory is a single instance, the choice is made once, on
            // the first resolve, from ExplicitHexFilePath: null or empty selects the embedded
            // resource.
            builder.RegisterType<ExplicitArgumentHexFileContentResolver>().AsSelf().SingleInstance();
            // -f replaces the embedded firmware
            builder.Register<IHexFileContentResolver>(c => string.IsNullOrEmpty(c.Resolve<ICommandLineArgs>().ExplicitHexFilePath)
                    ? c.Resolve<HexFileResourceContentResolver>()
                    : c.Resolve<ExplicitArgumentHexFileContentResolver>())
                .SingleInstance();
        }
    }
}
