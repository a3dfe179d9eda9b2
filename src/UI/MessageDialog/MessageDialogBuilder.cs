/*
 * Collects a dialog's title, message and up to three button captions through chained setters. It
 * then hands them all at once to the shared dialog context and awaits which button was clicked.
 * The factory gives each caller a fresh builder over that one context, so settings from one dialog
 * do not carry into the next.
 */
using System.Threading.Tasks;

namespace Configurator.UI.MessageDialog
{
    public class MessageDialogBuilder : IMessageDialogBuilder
    {
        private readonly IMessageDialogContext _dialogContext;

        public MessageDialogBuilder(IMessageDialogContext dialogContext)
        {
            _dialogContext = dialogContext;
        }

        private string _title;

        public IMessageDialogBuilder SetTitle(string title)
        {
            this._title = title;
            return this;
        }

        private string _message;

        public IMessageDialogBuilder SetMessage(string message)
        {
            this._message = message;
            return this;
        }

        /// <summary>
        /// A button's caption stays null unless its Enable method is called, and the context
        /// receives that null as given.
        /// </summary>
        private string _button1Title;

        public IMessageDialogBuilder EnableButton1(string title)
        {
            _button1Title = title;
            return this;
        }

        private string _button2Title;

        public IMessageDialogBuilder EnableButton2(string title)
        {
            _button2Title = title;
            return this;
        }

        private string _button3Title;

        public IMessageDialogBuilder EnableButton3(string title)
        {
            _button3Title = title;
            return this;
        }
        
        /// <summary>
        /// The fields are read only when this runs, so setters called earlier in any order all
        /// apply. The builder keeps its values if ShowDialog is called again.
        /// </summary>
        public async Task<ClickedDialogButton> ShowDialog()
        {
            return await _dialogContext.ShowDialog(
                this._title,
                this._message,
                this._button1Title,
                this._button2Title,
                this._button3Title);
        }
    }

    public class MessageDialogBuilderFactory : IMessageDialogBuilderFactory
    {
        private readonly IMessageDialogContext _dialogContext;

        public MessageDialogBuilderFactory(IMessageDialogContext dialogContext)
        {
            this._dialogContext = dialogContext;
        }
        
        /// <summary>
        /// Each call returns a new builder with empty fields, all sharing the same dialog context.
        /// </summary>
        public IMessageDialogBuilder CreateBuilder()
        {
            return new MessageDialogBuilder(this._dialogContext);
        }
    }
}
