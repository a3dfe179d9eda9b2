/*
 * Lets the user pick a backup file in an open dialog. BeforeNavigateNextAsync refuses a file that
 * does not exist with a warning; otherwise a restore process is built from the file and
 * registered as the current process.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using Configurator.Progress;
using Configurator.UI;
using Configurator.UI.MessageDialog;
using Microsoft.Win32;

namespace Configurator.Backup.UI
{
    [ExcludeFromCodeCoverage]
    public partial class RestoreConfiguration : Page, INotifyPropertyChanged, IBeforeNavigateNext
    {
        private readonly IMessageDialogBuilderFactory _messageDialogBuilderFactory;
        private readonly INavigationUIController _navigationUI;
        private readonly CurrentProcessSetter _currentProcessSetter;
        private readonly RestoreProcessFactory _restoreProcessFactory;
        /// <summary>
        /// Set from the open dialog through FileName; it stays null until a file is picked.
        /// </summary>
        private string _fileName;

        public RestoreConfiguration(
                INavigationUIController navigationUI,
                IMessageDialogBuilderFactory messageDialogBuilderFactory,
                CurrentProcessSetter currentProcessSetter,
                RestoreProcessFactory restoreProcessFactory)
        {
            _navigationUI = navigationUI;
            _messageDialogBuilderFactory = messageDialogBuilderFactory;
            _currentProcessSetter = currentProcessSetter;
            _restoreProcessFactory = restoreProcessFactory;

            // Bindings on this page resolve against the page's own properties, such as FileName.
            DataContext = this;

            // This must run before OpenConfigurationButton is used, because the named element is
            // created here.
            InitializeComponent();

            _navigationUI.LanguageButtonState = NavigationButtonState.Active;
            _navigationUI.DeviceButtonState = NavigationButtonState.Active;
            _navigationUI.PreviousButtonState = NavigationButtonState.Active;
            // All four navigation buttons are enabled; moving on is checked later in
            // BeforeNavigateNextAsync instead.
            _navigationUI.NextButtonState = NavigationButtonState.Active;

            OpenConfigurationButton.Click += async (sender, args) =>
                    await OpenConfigurationButton_OnClick();
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                // There is no equality check, so assigning the same path still raises
                // PropertyChanged.
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Task OpenConfigurationButton_OnClick()
        {
            var dialog = new OpenFileDialog { Filter = FileDialogFilter.BackupFileFilter };
            // ShowDialog returns bool?, and only an explicit true takes the path, so cancelling or
            // closing the dialog keeps the previous FileName.
            if (dialog.ShowDialog() == true)
            {
                FileName = dialog.FileName;
            }
            return Task.CompletedTask;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc />
        public async Task BeforeNavigateNextAsync(CancelEventArgs args)
        {
            // Checked again here because the picked file may have been moved or deleted since; a
            // blank or whitespace path counts as no file.
            if (string.IsNullOrWhiteSpace(FileName) || !File.Exists(FileName))
            {
                // Stops the navigation, and no restore process is registered in this case.
                args.Cancel = true;

                await _messageDialogBuilderFactory
                    .CreateBuilder()
                    .SetTitle(Configurator.Properties.Resources.TUT_MessageDialog_Title_Attention)
                    .SetMessage(Configurator.Properties.Resources.TUT_InvalidPathMessage)
                    .EnableButton1(Configurator.Properties.Resources.TUT_MessageDialog_Button_OK)
                    .ShowDialog();

                return;
            }

            // The process is only built here; the file itself is opened later, when RestoreProcess
            // starts.
            _currentProcessSetter.SetProcess(_restoreProcessFactory.Create(FileName));
        }
    }
}
