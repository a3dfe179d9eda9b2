/*
 * Main menu page shown for a connected device. On load it enables or disables the backup, update
 * and restore buttons according to the current device's status. Each button hands off to the menu
 * flow navigator to start its flow. The navigation bar shows the language and device buttons and
 * hides the previous and next buttons.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Configurator.Device;
using Configurator.Device.Searching;
using Configurator.UI.Language;

namespace Configurator.UI.Menu
{
    [ExcludeFromCodeCoverage]
    public partial class MainMenu : Page
    {
        private readonly IMainMenuFlowNavigator _mainMenuFlow;
        private readonly ICurrentDevice _currentDevice;

        public MainMenu(INavigationUIController navigationUI, IMainMenuFlowNavigator mainMenuFlow, ICurrentDevice currentDevice)
        {
            _mainMenuFlow = mainMenuFlow;
            _currentDevice = currentDevice;
            InitializeComponent();
            navigationUI.LanguageButtonState = NavigationButtonState.Active;
            navigationUI.PreviousButtonState = NavigationButtonState.Hidden;
            navigationUI.NextButtonState = NavigationButtonState.Hidden;
            navigationUI.DeviceButtonState = NavigationButtonState.Active;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // DeviceInfo must already be set when the page loads, because a null value here
            // throws. A Status value not listed below leaves the buttons unchanged.
            switch (_currentDevice.DeviceInfo.Status)
            {
                // Invalid and InvalidUc disable the same three buttons; only Valid enables all of
                // them.
                case DeviceStatus.Invalid:
                    BackupButton.IsEnabled = false;
                    UpdateButton.IsEnabled = false;
                    RestoreButton.IsEnabled = false;
                    break;
                case DeviceStatus.Valid:
                    BackupButton.IsEnabled = true;
                    UpdateButton.IsEnabled = true;
                    RestoreButton.IsEnabled = true;
                    break;
                case DeviceStatus.InvalidUc:
                    BackupButton.IsEnabled = false;
                    UpdateButton.IsEnabled = false;
                    RestoreButton.IsEnabled = false;
                    break;
                case DeviceStatus.OnlyBackup:
                    BackupButton.IsEnabled = true;
                    UpdateButton.IsEnabled = false;
                    RestoreButton.IsEnabled = false;
                    break;
            }
        }

        /// <summary>
        /// Each click handler only starts its matching flow; which buttons can be clicked is
        /// decided by the states set in OnLoaded.
        /// </summary>
        private void BackupButton_OnClick(object sender, RoutedEventArgs e)
        {
            _mainMenuFlow.StartBackupFlow();
        }

        private void UpdateButton_OnClick(object sender, RoutedEventArgs e)
        {
            _mainMenuFlow.StartUpdateFlow();
        }

        private void RecoverButton_OnClick(object sender, RoutedEventArgs e)
        {
            _mainMenuFlow.StartRecoverFlow();
        }
    }
}
