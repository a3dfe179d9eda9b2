/*
 * Code-behind for the dialog overlay. It binds its visuals to the injected dialog context and
 * reports which of its three buttons was pressed to that same context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Configurator.UI.MessageDialog
{
    [ExcludeFromCodeCoverage]
    public partial class MessageDialog
    {
        public MessageDialogContext DialogContext { get; }

        public MessageDialog(MessageDialogContext dialogContext)
        {
            InitializeComponent();
            this.DialogContext = dialogContext;
            // The context is both the binding source for the dialog's content and the receiver of
            // the button clicks below.
            this.DataContext = this.DialogContext;
        }

        private void Button1_OnClick(object sender, RoutedEventArgs e)
        {
            DialogContext.ButtonClicked(ClickedDialogButton.Button1);
        }

        private void Button2_OnClick(object sender, RoutedEventArgs e)
        {
            DialogContext.ButtonClicked(ClickedDialogButton.Button2);
        }

        private void Button3_OnClick(object sender, RoutedEventArgs e)
        {
            DialogContext.ButtonClicked(ClickedDialogButton.Button3);
        }
    }
}
