/*
 * Hosts the main window. It shows pages published through the shared page context and lays a
 * hidden message dialog over the whole layout. It forwards the next, previous, language and device
 * buttons to the flow navigator. Because the window is its own DataContext, bindings reach
 * PageContext and NavigationUIController.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Configurator.UI.MessageDialog;

namespace Configurator.UI.MainWindow {
    [ExcludeFromCodeCoverage]
    public partial class MainWindow : Window
    {
        private readonly IFlowNavigator _flowNavigator;

        public MainWindow(
            IPageContext pageContext,
            IFlowNavigator flowNavigator,
            NavigationUIController navigationUI,
            MessageDialog.MessageDialog messageDialog)
        {
            PageContext = pageContext;
            _flowNavigator = flowNavigator;
            NavigationUIController = navigationUI;

            InitializeComponent();
            // The properties are assigned above, so bindings can already find them once the window
            // becomes its own binding source.
            DataContext = this;

            // Add dialog box layer
            messageDialog.DialogContext.DialogVisibility = Visibility.Hidden;
            // Spanning every row lets the dialog cover the whole grid when it is shown, and adding
            // it last places it above the other children.
            Grid.SetRowSpan(messageDialog, MainGrid.RowDefinitions.Count);
            MainGrid.Children.Add(messageDialog);

            // Click expects a void handler, so async lambdas wrap the Task-returning methods.
            NextButton.Click += async (sender, args) => await NextButton_Click(sender, args);
            PreviousButton.Click += async (sender, args) => await PreviousButton_Click(sender, args);
        }

        public IPageContext PageContext { get; }

        private void MainFrame_OnNavigated(object sender, NavigationEventArgs e)
        {
            // Removing the journal entry after each navigation keeps the frame from building a
            // back stack, since moving back is left to the flow navigator.
            MainFrame.NavigationService.RemoveBackEntry();
        }
        
        public NavigationUIController NavigationUIController { get; }

        private async Task NextButton_Click(object sender, RoutedEventArgs e)
        {
            await _flowNavigator.NextAsync();
        }
        private async Task PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            await _flowNavigator.PreviousAsync();
        }

        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            _flowNavigator.ChangeLanguage();
        }

        private void DeviceButton_Click(object sender, RoutedEventArgs e)
        {
            _flowNavigator.ChangeDevice();
        }
    }    
}
