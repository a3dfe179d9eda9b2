using System.Threading.Tasks;

namespace Configurator.UI.MessageDialog
{
    public enum ClickedDialogButton
    {
        Button1,
        Button2,
        Button3
    }

    public interface IMessageDialogContext
    {
        /// <summary>
        /// Displays a dialog and returns the number of the clicked button
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="message">Message, body text of the dialog</param>
        /// <param name="button1Title">Button with result 1</param>
        /// <param name="button2Title">Button with result 2</param>
        Task<ClickedDialogButton> ShowDialog(string title, string message, string button1Title = null, string button2Title = null, string button3Title = null);
    }
}
