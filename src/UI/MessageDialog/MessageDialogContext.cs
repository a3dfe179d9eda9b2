/*
 * View model for one shared message overlay that stacks dialog requests. Each ShowDialog call
 * pushes an entry, shows it, and awaits that entry's TaskCompletionSource. ButtonClicked completes
 * the topmost entry with the pressed button. When an awaited entry finishes, the entry that was on
 * top when it was pushed is shown again, or the overlay is hidden if there was none. Every access
 * to the stack locks on the stack list itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Configurator.UI.MessageDialog
{
    /// <summary>
    /// Per-button view state. Visibility starts at Visibility.Visible, the enum's zero value, until
    /// DisplayStackEntry sets it from the entry.
    /// </summary>
    public class MessageDialogButtonContext : INotifyPropertyChanged
    {
        private Visibility _visibility;
        private string _title = "Button";

        public Visibility Visibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                NotifyPropertyChanged("Visibility");
            }
        }

        public string Title
        {
            get => _title;
            set { _title = value; NotifyPropertyChanged("Title"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged ([CallerMemberName] string propertyName = "") { PropertyChanged?.Invoke ( this , new PropertyChangedEventArgs ( propertyName ) ); }
    }

    public class MessageDialogContext : INotifyPropertyChanged, IMessageDialogContext
    {
        /// <summary>
        /// One pending dialog request; a null button title means that button is hidden while this
        /// entry is shown.
        /// </summary>
        private class DialogStackEntry
        {
            public DialogStackEntry()
            {
                Completion = new TaskCompletionSource<ClickedDialogButton>();
            }

            public string Title { get; set; }
            public string Message { get; set; }
            public string Button1Title { get; set; }
            public string Button2Title { get; set; }
            public string Button3Title { get; set; }
            public TaskCompletionSource<ClickedDialogButton> Completion { get; }
        }

        /// <summary>
        /// Used as a stack, with the last element the one on screen; the list also serves as the
        /// lock object.
        /// </summary>
        readonly List<DialogStackEntry> _activeDialogs = new List<DialogStackEntry>();
        /// <summary>
        /// Starts at Visibility.Visible, the enum default, and only becomes Hidden when the last
        /// remaining dialog is answered.
        /// </summary>
        private Visibility _visibility;
        /// <summary>
        /// DisplayStackEntry changes these objects in place rather than replacing them, so bindings
        /// to their Title and Visibility stay attached.
        /// </summary>
        private MessageDialogButtonContext _button1 = new MessageDialogButtonContext ();
        private MessageDialogButtonContext _button2 = new MessageDialogButtonContext ();
        private MessageDialogButtonContext _button3 = new MessageDialogButtonContext ();
        private string _message = "Message";
        private string _title = "Title";

        public MessageDialogButtonContext Button1
        {
            get => _button1;
            set { _button1 = value; NotifyPropertyChanged("Button1"); }
        }

        public MessageDialogButtonContext Button2
        {
            get => _button2;
            set { _button2 = value; NotifyPropertyChanged("Button2"); }
        }

        public MessageDialogButtonContext Button3
        {
            get => _button3;
            set { _button3 = value; NotifyPropertyChanged("Button3"); }
        }

        public string Title
        {
            get => _title;
            set { _title = value; NotifyPropertyChanged("Title"); }
        }

        public string Message
        {
            get => _message;
            set { _message = value; NotifyPropertyChanged("Message"); }
        }

        public Visibility DialogVisibility
        {
            get => _visibility;
            set
            {
                _visibility = value;
                NotifyPropertyChanged("DialogVisibility");
            }
        }

        /// <summary>
        /// Returns once a button is clicked while this entry is the topmost one.
        /// </summary>
        public async Task<ClickedDialogButton> ShowDialog ( string title , string message , string button1Title = null , string button2Title = null , string button3Title = null)
        {
            var stackEntry = new DialogStackEntry
            {
                Title = title,
                Message = message,
                Button1Title = button1Title,
                Button2Title = button2Title,
                Button3Title = button3Title,
            };

            DialogStackEntry lastEntry;
            lock (_activeDialogs)
            {
                // The current top is captured before the push, so this exact entry can be restored
                // when the new one closes.
                lastEntry = _activeDialogs.LastOrDefault();

                _activeDialogs.Add(stackEntry);
                DisplayStackEntry(stackEntry);
                // The check avoids raising a change notification when the overlay is already
                // visible.
                if (DialogVisibility != Visibility.Visible)
                {
                    DialogVisibility = Visibility.Visible;
                }
            }

            // The await sits outside the lock, because C# does not allow await inside a lock block
            // and the lock must be free for ButtonClicked.
            var result = await stackEntry.Completion.Task;
            lock (_activeDialogs)
            {
                // Example: A is shown, then B on top of it; clicking completes B, which shows A
                // again; clicking again completes A, whose captured entry is null, so the overlay
                // hides.
                if (lastEntry != null)
                {
                    DisplayStackEntry(lastEntry);
                }
                else
                {
                    DialogVisibility = Visibility.Hidden;
                }

                // The entry is removed only after the entry beneath it has been redisplayed.
                _activeDialogs.Remove(stackEntry);
            }

            return result;
        }

        private void DisplayStackEntry(DialogStackEntry entry)
        {
            Title = entry.Title;
            Message = entry.Message;
            Button1.Title = entry.Button1Title;
            Button2.Title = entry.Button2Title;
            Button3.Title = entry.Button3Title;
            // Hidden rather than Collapsed, so the button row keeps its layout. For example, a
            // dialog with only a Button1 title shows one button and hides the other two.
            Button1.Visibility = entry.Button1Title == null ? Visibility.Hidden : Visibility.Visible;
            Button2.Visibility = entry.Button2Title == null ? Visibility.Hidden : Visibility.Visible;
            Button3.Visibility = entry.Button3Title == null ? Visibility.Hidden : Visibility.Visible;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged ( [CallerMemberName] string propertyName = "" ) { PropertyChanged?.Invoke ( this , new PropertyChangedEventArgs ( propertyName ) ); }

        /// <summary>
        /// Does nothing when no dialog is pending, so a click on an empty overlay is ignored.
        /// </summary>
        public void ButtonClicked(ClickedDialogButton clickedButton)
        {
            lock (_activeDialogs)
            {
                var lastEntry = _activeDialogs.LastOrDefault();
                if (lastEntry == null)
                {
                    return;
                }
                // Completing the task resumes the ShowDialog call that is awaiting this entry,
                // which restores the entry beneath and removes this one.
                lastEntry.Completion.SetResult(clickedButton);
            }
        }
    }
}
