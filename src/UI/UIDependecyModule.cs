/*
 * Registers the window, the pages, the navigation services and the dialog parts with Autofac. The
 * window and pages are created anew on each resolve. The page context, page service, navigation
 * controller, disconnect handler, dialog context and builder factory are each a single shared
 * instance. That sharing is what lets the page service and the window see the same page state.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Configurator.Backup.UI;
using Configurator.Device.UI;
using Configurator.Progress.UI;
using Configurator.UI.Language;
using Configurator.UI.MainWindow;
using Configurator.UI.Menu;
using Configurator.UI.MessageDialog;
using Configurator.UI.Update;

namespace Configurator.UI
{
    [ExcludeFromCodeCoverage]
    public class UIDependecyModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Start with MainWindow
            builder.RegisterType<MainWindow.MainWindow>().AsSelf().InstancePerDependency();

            // Add pages
            builder.RegisterType<LanguageSelection>().AsSelf().InstancePerDependency();
            // Per-dependency pages give PageService a new page object each time it resolves one in
            // a new child scope.
            builder.RegisterType<DeviceSelection>().AsSelf().InstancePerDependency();
            builder.RegisterType<UpdateBackupConfiguration>().AsSelf().InstancePerDependency();
            builder.RegisterType<BackupConfiguration>().AsSelf().InstancePerDependency();
            builder.RegisterType<RestoreConfiguration>().AsSelf().InstancePerDependency();
            builder.RegisterType<Process>().AsSelf().InstancePerDependency();

            builder.RegisterType<MainMenu>().AsSelf().InstancePerDependency();

            // Add page context that can be switched by page service
            builder.RegisterType<PageContext>()
                .AsSelf()
                .As<IPageContext>()
                .SingleInstance();

            // UI Depenendent services
            builder.RegisterType<PageService>()
                .AsSelf()
                .As<IFlowNavigator>()
                .As<IMainMenuFlowNavigator>()
                .As<ICultureChangeListener>()
                .SingleInstance();
            // Registered as a single instance, so MainWindow and anything resolving the interface
            // share one controller.
            builder.RegisterType<NavigationUIController>()
                .AsSelf()
                .As<INavigationUIController>()
                .SingleInstance();
            builder.RegisterType<DeviceDisconnectHandler>().AsSelf()
                .SingleInstance();
            
            // UI for dialogs box
            builder.RegisterType<MessageDialog.MessageDialog>().AsSelf().InstancePerDependency();
            // The dialog view is per dependency but its context is single, so builders from the
            // factory drive the same context that the window's dialog binds to.
            builder.RegisterType<MessageDialogContext>().AsSelf().As<IMessageDialogContext>().SingleInstance();
            builder.RegisterType<MessageDialogBuilderFactory>().As<IMessageDialogBuilderFactory>().SingleInstance();
        }
    }
}
