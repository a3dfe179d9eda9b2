/*
 * Shows the devices found by the device finder as a selectable list and hands the chosen one on
 * before the flow moves to the next step. On load, the page releases any current device, starts
 * the finder if needed, copies its active devices and installs arrival and leave callbacks that
 * update the list on the UI thread, matching ports case-insensitively. Selecting an entry whose
 * status is Valid or OnlyBackup enables Next. BeforeNavigateNextAsync then stops searching, closes
 * every other found device and passes the selection to CurrentDeviceSetter.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Configurator.Device.Searching;
using Configurator.Properties;
using Configurator.UI;
using Microsoft.Extensions.Logging;

namespace Configurator.Device.UI
{
    [ExcludeFromCodeCoverage]
    public partial class DeviceSelection : IBeforeNavigateNext
    {
        private readonly CurrentDeviceSetter _currentDeviceSetter;
        private readonly IDeviceFinder _deviceFinder;
        private readonly INavigationUIController _navigationUI;
        private readonly IFlowNavigator _flowNavigator;
        /// <summary>
        /// Static so the nested DeviceInfo rows can log; each new page instance overwrites it.
        /// </summary>
        private static ILogger<DeviceSelection> logger;


        /// <summary>
        /// List row wrapping a finder entry. It reads Status from the shared IDeviceInfo each time,
        /// so its text and Enabled reflect later rechecks whenever bindings read them again.
        /// </summary>
        public class DeviceInfo
        {
            private readonly Command _cmd;

            public DeviceInfo(IDeviceInfo info, Action<DeviceInfo> onDoubleClick)
            {
                Info = info;
                _cmd = new Command(() => onDoubleClick?.Invoke(this));
            }

            public IDevice Device => Info?.Device;
            public IDeviceInfo Info { get; }
            
            /// <summary>
            /// OnlyBackup rows stay selectable alongside Valid ones; InvalidUc and every other
            /// status cannot be chosen.
            /// </summary>
            public bool Enabled => Info?.Status == Searching.DeviceStatus.Valid || Info?.Status == Searching.DeviceStatus.OnlyBackup;

            public string PortName
            {
                get
                {
                    // Example: an OnlyBackup device on COM4 shows the entry text for COM4 followed
                    // by the newer-firmware note in parentheses, while a Valid row gets no suffix.
                    var res = string.Format(Properties.Resources.TUT_DeviceSelection_Entry, Device.Port ?? "UNKNOWN");
                    logger.LogTrace("Requesting Status for port {port} status {status}", Device.Port, Info.Status);
                    if (Info.Status == Searching.DeviceStatus.InvalidUc)
                        res = $"{res} ({Properties.Resources.TUT_DeviceSelection_InvalidFirmware})";
                    else if (Info.Status == Searching.DeviceStatus.OnlyBackup)
                        res = $"{res} ({Properties.Resources.TUT_DeviceSelection_NewerFirmware})";

                    return res;
                }
            }

            public ICommand DoubleClickCommand => _cmd;

            public override string ToString()
            {
                return string.Format(Properties.Resources.TUT_DeviceSelection_Entry, Device?.Port ?? "UNKNOWN");
            }
        }

        /// <summary>
        /// Minimal ICommand that always allows execution. CanExecuteChanged is never raised, so
        /// warning 67 for the unused event is suppressed.
        /// </summary>
        private class Command : ICommand
        {
            private readonly Action _onExecute;

            public Command(Action onExecute)
            {
                _onExecute = onExecute;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                _onExecute?.Invoke();
            }

      #pragma warning disable 67
            public event EventHandler CanExecuteChanged;
      #pragma warning restore 67
        }

        public DeviceSelection(INavigationUIController navigationUI, IDeviceFinder deviceFinder, CurrentDeviceSetter currentDeviceSetter, IFlowNavigator flowNavigator, ILogger<DeviceSelection> logger)
        {
            _navigationUI = navigationUI;
            _deviceFinder = deviceFinder;
            _currentDeviceSetter = currentDeviceSetter;
            _flowNavigator = flowNavigator;
            DeviceSelection.logger = logger;
            Devices = new ObservableCollection<DeviceInfo>();
            
            InitializeComponent();

            _navigationUI.LanguageButtonState = NavigationButtonState.Active;
            _navigationUI.PreviousButtonState = NavigationButtonState.Hidden;
            // Next stays disabled until a selectable entry is chosen in the list.
            _navigationUI.NextButtonState = NavigationButtonState.Disabled;
            _navigationUI.DeviceButtonState = NavigationButtonState.Hidden;

            Loaded += Page_Loaded;
            AvailablePortList.MouseDoubleClick += async (sender, e) => await AvailablePortList_OnMouseDoubleClick(e);
        }

        public ObservableCollection<DeviceInfo> Devices { get; }

        public Task BeforeNavigateNextAsync(CancelEventArgs args)
        {
            // Without a selection, navigation is cancelled and nothing is stopped or closed.
            var selection = (DeviceInfo) AvailablePortList.SelectedItem;
            if (selection == null)
            {
                args.Cancel = true;
                return Task.CompletedTask;
            }

            _deviceFinder.StopSearching();
            foreach (var dev in _deviceFinder.ActiveDevices)
            {
                // Every other found device is closed and disposed, matching ports
                // case-insensitively; failures are ignored so one bad port does not block
                // navigation.
                if (!dev.Device.Port.Equals(selection.Device.Port, StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        dev.Device.Close();
                        dev.Device.Dispose();
                    }
                    catch (Exception)
                    {
                        //ignore
                    }
                }
            }

            // From here, CurrentDeviceSetter holds the selected device, and Page_Loaded calls
            // CloseCurrent on it when the page is shown again.
            _currentDeviceSetter.InitializeDevice(selection.Device, selection.Info);

            return Task.CompletedTask;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Releases any device chosen earlier before searching resumes.
            _currentDeviceSetter.CloseCurrent(false);
            if (!_deviceFinder.IsActive)
                _deviceFinder.StartSearching();

            // Devices found before this page loaded are listed from the finder's snapshot.
            foreach (var d in _deviceFinder.ActiveDevices)
            {
                Devices.Add(new DeviceInfo(d, OnDeviceInfoDoubleClicked));
            }

            // Callbacks arrive on finder threads, so list changes are queued to the UI thread.
            // Assigning the properties replaces any callbacks set by an earlier load instead of
            // stacking them.
            _deviceFinder.OnDeviceArrived = device =>
            {
                Dispatcher?.BeginInvoke(new Action(() =>
                {
                    // A port can be reported again after leaving and returning, or may already be
                    // in the snapshot, so entries whose port name is already listed are skipped.
                    if (Devices.Any(x => x.Device.Port.Equals(device.Device.Port, StringComparison.InvariantCultureIgnoreCase)))
                        return; // already on list
                    Devices.Add(new DeviceInfo(device, OnDeviceInfoDoubleClicked));
                }));
            };
            _deviceFinder.OnDeviceLeaved = device =>
            {
                Dispatcher?.BeginInvoke(new Action(() =>
                {
                    var toRemove = Devices.FirstOrDefault(x => x.Device.Port.Equals(device.Device.Port, StringComparison.InvariantCultureIgnoreCase));
                    if (toRemove == null)
                        return; // not on list

                    Devices.Remove(toRemove);
                }));
            };
        }

        private void OnDeviceInfoDoubleClicked(DeviceInfo di)
        {
            // Acts on the list's current selection rather than on the row passed in, and only when
            // that selection is enabled.
            var selection = (DeviceInfo) AvailablePortList.SelectedItem;
            if (selection == null)
                return;

            if (!selection.Enabled)
                return;

            _flowNavigator.NextAsync();
        }

        private void AvailablePortList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selection = (DeviceInfo) AvailablePortList.SelectedItem;

            // Example: selecting an InvalidUc row or clearing the selection disables Next, while a
            // Valid or OnlyBackup row enables it.
            _navigationUI.NextButtonState = selection?.Enabled == true ? NavigationButtonState.Active : NavigationButtonState.Disabled;
        }

        private async Task AvailablePortList_OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (e.OriginalSource == null)
                return;
            
            if (!(e.OriginalSource is ContentPresenter contentPresenter))
                return;
            
            if (contentPresenter.Content == null)
                return;
            
            if (!(e.OriginalSource is DeviceInfo deviceInfo))
                return;

            if (deviceInfo.Info.Status != Searching.DeviceStatus.Valid)
                return;
            
            await _flowNavigator.NextAsync();
        }
    }
}
