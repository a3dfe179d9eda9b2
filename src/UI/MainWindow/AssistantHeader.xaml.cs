/*
 * Header control for the standard assistant steps that exposes a bindable Subtitle string, backed
 * by a dependency property whose default text is "Subtitle" until markup or code sets it.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Configurator.UI.MainWindow
{
    /// <summary>
    /// Interaction logic for AssistantHeader.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class AssistantHeader : UserControl
    {
        public AssistantHeader ()
        {
            this.InitializeComponent ();
        }

        /// <summary>
        /// Sub Title for standard Assistant Dialogs
        /// </summary>
        public string Subtitle
        {
            // The CLR wrapper only forwards to GetValue and SetValue, because bindings and styles
            // write the dependency property directly, so any logic added here would be skipped.
            get { return (string)GetValue (SubtitleProperty); }
            set { SetValue (SubtitleProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Subtitle.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register ("Subtitle", typeof (string), typeof (AssistantHeader), new UIPropertyMetadata ("Subtitle"));
    }
}
