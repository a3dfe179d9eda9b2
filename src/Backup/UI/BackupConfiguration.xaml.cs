/*
 * Lets the user pick a backup file in a save dialog and checks that choice when the wizard moves
 * forward. The click handler stores the chosen path in FileName, which raises PropertyChanged so
 * bindings on this page refresh. BeforeNavigateNextAsync then validates the path. If it is
 * invalid, navigation is cancelled and a warning is shown. Otherwise a backup process is built
 * from the file and registered as the current process.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Configurator.Properties;
using Configurator.UI;

using Configurator.Progress;
using Configurator.UI.MessageDialog;

using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace Configurator.Backup.UI
{
    /// <summary>
    /// Interaction logic for BackupConfiguration.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class BackupConfiguration : Page, INotifyPropertyChanged,
                                                IBeforeNavigateNext
    {
        private readonly IMessageDialogBuilderFactory _messageDialogBuilderFactory;
        private readonly INavigationUIController _navigationUI;

        private readonly CurrentProcessSetter _currentProcessSetter;
        private readonly BackupProcessFactory _backupProcessFactory;

        /// <summary>
        /// Stays null until a file is confirmed in the dialog, and the navigation check treats null
        /// as invalid.
        /// </summary>
        private string _fileName;

        public BackupConfiguration(
                INavigationUIController navigationUI,
                IMessageDialogBuilderFactory messageDialogBuilderFactory,
                CurrentProcessSetter currentProcessSetter,
                BackupProcessFactory backupProcessFactory)
        {
            _navigationUI = navigationUI;
            _messageDialogBuilderFactory = messageDialogBuilderFactory;
            _currentProcessSetter = currentProcessSetter;
            _backupProcessFactory = backupProcessFactory;

            // Bindings in the page resolve against this instance, so FileName changes reach the UI
            // through PropertyChanged.
            DataContext = this;

            InitializeComponent();

            // All four navigation buttons are enabled at once, so Next is allowed before any file
            // is chosen; BeforeNavigateNextAsync is what blocks moving on without a valid path.
            _navigationUI.LanguageButtonState = NavigationButtonState.Active;
            _navigationUI.DeviceButtonState = NavigationButtonState.Active;
            _navigationUI.PreviousButtonState = NavigationButtonState.Active;
            _navigationUI.NextButtonState = NavigationButtonState.Active;

            SaveConfigurationButton.Click += async (sender, args) =>
                    await SaveConfigurationButton_OnClick();
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                OnPropertyChanged(nameof(FileName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private Task SaveConfigurationButton_OnClick()
        {
            var dialog = new SaveFileDialog { Filter = FileDialogFilter.BackupFileFilter };
            // ShowDialog returns a nullable bool, and only true, meaning the user confirmed,
            // updates FileName, so cancelling keeps any earlier choice.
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
            bool isFileNameValid = !string.IsNullOrWhiteSpace(FileName);
            if (isFileNameValid)
            {
                try
                {
                    // The result is discarded because the call is only used to throw on malformed
                    // paths, which then marks the name invalid.
                    System.IO.Path.GetFullPath(FileName);
                }
                catch (Exception)
                {
                    isFileNameValid = false;
                }
            }

            if (!isFileNameValid)
            {
                // Set before awaiting the warning, so the wizard does not advance whatever the
                // dialog returns.
                args.Cancel = true;

                await _messageDialogBuilderFactory
                    .CreateBuilder()
                    .SetTitle(Configurator.Properties.Resources.TUT_MessageDialog_Title_Attention)
                    .SetMessage(Configurator.Properties.Resources.TUT_InvalidPathMessage)
                    .EnableButton1(Configurator.Properties.Resources.TUT_MessageDialog_Button_OK)
                    .ShowDialog();

                return;
            }

            // Reads the backing field, which holds the same value that FileName just validated.
            _currentProcessSetter.SetProcess(_backupProcessFactory.Create(_fileName));
        }
    }
}
