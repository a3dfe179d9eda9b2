/*
 * Wizard page where the user picks where to save a configuration backup. The page is its own
 * DataContext, so its XAML binds straight to FileName. The button handler opens a save dialog and
 * stores the chosen path. When the wizard moves on, BeforeNavigateNextAsync checks that the path
 * is usable, cancels and warns if it is not, and passes an update process built from the path to
 * the current-process setter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Configurator.Progress;
using Configurator.UI.MessageDialog;
using Configurator.Update;
using Microsoft.Win32;
using ComponentModel = System.ComponentModel;

namespace Configurator.UI.Update
{
    /// <summary>
    /// Interaction logic for UpdateBackupConfiguration.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class UpdateBackupConfiguration : ComponentModel.INotifyPropertyChanged, IBeforeNavigateNext
    {
        private readonly IFlowNavigator _flowNavigator;
        private readonly IMessageDialogBuilderFactory _messageDialogBuilderFactory;
        private readonly INavigationUIController _navigationUI;
        private readonly CurrentProcessSetter _currentProcessSetter;
        private readonly UpdateProcessFactory _updateProcessFactory;
        private string _fileName;

        public UpdateBackupConfiguration (INavigationUIController navigationUI,
                                          IFlowNavigator flowNavigator,
                                          IMessageDialogBuilderFactory messageDialogBuilderFactory,
                                          CurrentProcessSetter currentProcessSetter,
                                          UpdateProcessFactory updateProcessFactory
        )
        {
            _navigationUI = navigationUI;
            _flowNavigator = flowNavigator;
            _messageDialogBuilderFactory = messageDialogBuilderFactory;
            _currentProcessSetter = currentProcessSetter;
            _updateProcessFactory = updateProcessFactory;

            // DataContext is assigned before InitializeComponent, so the bindings parsed from XAML
            // resolve against this page from the start.
            this.DataContext = this;
            this.InitializeComponent ();

            // All four navigation buttons are enabled on entry; an invalid path is caught later in
            // BeforeNavigateNextAsync, not by disabling Next.
            _navigationUI.LanguageButtonState = NavigationButtonState.Active;
            _navigationUI.DeviceButtonState = NavigationButtonState.Active;
            _navigationUI.PreviousButtonState = NavigationButtonState.Active;
            _navigationUI.NextButtonState = NavigationButtonState.Active;

            // The async lambda awaits the Task-returning handler; that task is already completed,
            // because the dialog runs synchronously.
            this.SaveConfigurationButton.Click += async (sender, args) => await this.SaveConfigurationButton_OnClick ();
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                _fileName = value;
                // Raising the notification lets the bound view show a path picked through the
                // dialog or changed in code.
                OnPropertyChanged(nameof(FileName));
            }
        }

        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private Task SaveConfigurationButton_OnClick ()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = FileDialogFilter.BackupFileFilter,
            };

            // ShowDialog returns a nullable bool; both null and false, which mean cancel, leave
            // the previous FileName as it was.
            if ( saveFileDialog.ShowDialog () ?? false )
            {
                FileName = saveFileDialog.FileName;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name; FileName passes nameof
        /// explicitly, which gives the same string.
        /// </summary>
        protected virtual void OnPropertyChanged ([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke (this, new ComponentModel.PropertyChangedEventArgs (propertyName));
        }

        public async Task BeforeNavigateNextAsync (ComponentModel.CancelEventArgs args)
        {
            // A path is valid when it is not blank and Path.GetFullPath accepts it. For example, "
            // " fails the first check, and a name with characters such as '<' makes GetFullPath
            // throw on .NET Framework.
            var isValidPath = !string.IsNullOrWhiteSpace(FileName);
            if (isValidPath)
            {
                try
                {
                    // The result is discarded, so only whether it throws matters; the file and its
                    // folder need not exist.
                    Path.GetFullPath(FileName);
                }
                catch (Exception)
                {
                    isValidPath = false;
                }
            }

            if (!isValidPath)
            {
                // Setting Cancel keeps the wizard on this step while the warning is shown.
                args.Cancel = true;
                await _messageDialogBuilderFactory.CreateBuilder ()
                    .SetTitle (Properties.Resources.TUT_MessageDialog_Title_Attention)
                    .SetMessage (Properties.Resources.TUT_InvalidPathMessage)
                    .EnableButton1 (Properties.Resources.TUT_MessageDialog_Button_OK)
                    .ShowDialog ();
                return;
            }
            // The process is built from the backing field, which holds the same value as FileName.
            _currentProcessSetter.SetProcess(_updateProcessFactory.Create(_fileName));
        }
    }
}
