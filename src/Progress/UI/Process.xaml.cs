/*
 * Page that runs the current process and shows its progress. It reads the process from
 * ICurrentProcess once, when the page is constructed, and starts it when the page loads, passing
 * itself as the page controller. The process can then set the progress bar, the step text and the
 * cancel button from any thread, because those calls go through the dispatcher. When the process
 * finishes, fails or is cancelled, a dialog reports the outcome and the flow moves forward or
 * back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Configurator.UI;
using Configurator.UI.MessageDialog;
using Microsoft.Extensions.Logging;

namespace Configurator.Progress.UI
{
    [ExcludeFromCodeCoverage]
    public partial class Process : Page, IProcessPageController
    {
        private readonly IFlowNavigator _flowNavigator;
        private readonly INavigationUIController _navigationUI;
        private readonly IMessageDialogBuilderFactory _dialogBuilderFactory;
        private readonly IProcess _process;
        private readonly ILogger<Process> _logger;

        public Process(INavigationUIController navigationUI, ICurrentProcess currentProcess,
            IMessageDialogBuilderFactory dialogBuilderFactory, IFlowNavigator flowNavigator, ILogger<Process> logger)
        {
            _flowNavigator = flowNavigator;
            _logger = logger;
            _navigationUI = navigationUI;
            _dialogBuilderFactory = dialogBuilderFactory;
            // The process is read only here, so SetProcess has to run before this page is
            // constructed.
            _process = currentProcess.Process;
            InitializeComponent();
            CancelButton.Click += (sender, args) => OnCancel();
            _navigationUI.DeviceButtonState = NavigationButtonState.Hidden;
            _navigationUI.LanguageButtonState = NavigationButtonState.Hidden;
            _navigationUI.PreviousButtonState = NavigationButtonState.Hidden;
            _navigationUI.NextButtonState = NavigationButtonState.Disabled;
            ProgressBar.Minimum = 0;
            ProgressBar.Maximum = 100;
            // The bar spans 0 to 100, so reported values are percentages; WPF coerces any value
            // outside that range to the nearer limit.
            ProgressHandler = new ProgressHandler(percentage => SetProgress(percentage));
            Loaded += async (sender, args) => await OnLoad();
        }

        private async Task OnLoad()
        {
            try
            {
                // A TaskCanceledException from here is treated as a user cancel; any other
                // exception is logged and treated as a failure.
                await _process.StartAsync(this);
                CancelButton.IsEnabled = false;
                _navigationUI.NextButtonState = NavigationButtonState.Active;
                await _dialogBuilderFactory.CreateBuilder().SetTitle(Properties.Resources.TUT_Process_Success_MessageTitle)
                    .SetMessage(Properties.Resources.TUT_Process_Success_MessageBody)
                    .EnableButton1(Properties.Resources.TUT_OK).ShowDialog();
                // The flow moves on only after the success dialog is closed.
                await _flowNavigator.NextAsync();
            }
            catch (TaskCanceledException)
            {
                var buttonResult = await _dialogBuilderFactory.CreateBuilder().SetTitle(Properties.Resources.TUT_Process_CancelButtonTitle)
                    .SetMessage(Properties.Resources.TUT_Process_Cancellation_MessageBody)
                    .EnableButton1(Properties.Resources.TUT_OK).ShowDialog();
                // Goes back only when the dialog result is 0; any other result leaves this page
                // shown.
                if (buttonResult == 0)
                    await _flowNavigator.PreviousAsync();
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Process failed");
                var buttonResult = await _dialogBuilderFactory.CreateBuilder().SetTitle(Properties.Resources.TUT_Process_Error_MessageTitle)
                    .SetMessage(Properties.Resources.TUT_Process_Error_MessageBody)
                    .EnableButton1(Properties.Resources.TUT_OK).ShowDialog();
                if (buttonResult == 0)
                    await _flowNavigator.PreviousAsync();
            }
        }

        private void OnCancel()
        {
            try
            {
                // An exception here is written to the console and then rethrown into the click
                // handler.
                _process.Cancel();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public bool CancelEnabled
        {
            // Unlike the setter, the getter reads the button directly, so it must be called on the
            // UI thread.
            get => CancelButton.IsEnabled;
            set => Dispatcher?.Invoke(() => CancelButton.IsEnabled = value);
        }

        public void SetProgress(double percentage) => Dispatcher?.Invoke(() => ProgressBar.Value = percentage);
        public void SetProcessSubText(string subText) => Dispatcher?.Invoke(() => StepDescription.Content = subText);
        public ProgressHandler ProgressHandler { get; }
    }
}
