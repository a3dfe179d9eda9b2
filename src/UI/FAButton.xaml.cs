/*
 * Defines a button with three bindable dependency properties: an icon string, a label and an icon
 * font. Each property has a default that applies until a value is set.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace Configurator.UI
{
    /// <summary>
    /// Interaktionslogik für FAButton.xaml
    /// </summary>

    [ExcludeFromCodeCoverage]
    public partial class FAButton : Button
    {
        public FAButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered under the name FaIcon, which the FaIcon wrapper property reads and writes.
        /// </summary>
        public static readonly DependencyProperty FaIconProperty =
            DependencyProperty.Register("FaIcon",typeof(string), typeof(FAButton), new UIPropertyMetadata("\uf004"));

        public string LabelContent
        {
            get { return (string) GetValue(LabelContentProperty); }
            set { SetValue(LabelContentProperty, value); }
        }

        public static readonly DependencyProperty LabelContentProperty =
           DependencyProperty.Register("LabelContent", typeof(string), typeof(FAButton), new UIPropertyMetadata("Button"));

        public string FaIcon
        {
            get { return (string) GetValue(FaIconProperty); }
            set { SetValue(FaIconProperty, value); }
        }

        /// <summary>
        /// The default font is looked up once, when the type is first initialized, so the
        /// application's resources must hold FontAwesomeSolid by then. FindResource throws if the
        /// resource is missing, and a resource of another type leaves the default null.
        /// </summary>
        public static readonly DependencyProperty FaFontProperty =
            DependencyProperty.Register("FaFont", typeof(FontFamily), typeof(FAButton), new UIPropertyMetadata(Application.Current.FindResource("FontAwesomeSolid") as FontFamily));

        public FontFamily FaFont
        {
            get { return (FontFamily) GetValue(FaFontProperty); }
            set { SetValue(FaFontProperty, value); }
        }
    }
}
