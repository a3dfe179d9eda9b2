/*
 * Fluent dialog builder: each setter returns the builder so calls chain, and ShowDialog ends the
 * chain with the clicked button.
 */
using System.Threading.Tasks;

namespace Configurator.UI.MessageDialog
{
    public interface IMessageDialogBuilder
    {
        IMessageDialogBuilder SetTitle(string title);
        IMessageDialogBuilder SetMessage(string message);
        IMessageDialogBuilder EnableButton1(string title);
        IMessageDialogBuilder EnableButton2(string title);
        IMessageDialogBuilder EnableButton3(string title);
        Task<ClickedDialogButton> ShowDialog();
    }

    /// <summary>
    /// Factory that produces IMessageDialogBuilder instances for dialogs.
    /// </summary>
    public interface IMessageDialogBuilderFactory
    {
        IMessageDialogBuilder CreateBuilder();
    }
}
