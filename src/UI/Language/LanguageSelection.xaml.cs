/*
 * Language page where choosing a list item switches the culture to the name in the item's Tag and
 * notifies the culture change listener. Double-clicking either language item moves the flow to the
 * next page.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Configurator.UI.Language
{
    [ExcludeFromCodeCoverage]
    public partial class LanguageSelection : Page
    {
        private readonly ICultureChangeListener _cultureChangeListener;
        private readonly IFlowNavigator _flowNavigator;

        public LanguageSelection(INavigationUIController navigationUI, ICultureChangeListener cultureChangeListener, IFlowNavigator flowNavigator)
        {
            _cultureChangeListener = cultureChangeListener;
            _flowNavigator = flowNavigator;
            InitializeComponent();
            navigationUI.PreviousButtonState = NavigationButtonState.Hidden;
            navigationUI.NextButtonState = NavigationButtonState.Active;
            navigationUI.LanguageButtonState = NavigationButtonState.Hidden;
            navigationUI.DeviceButtonState = NavigationButtonState.Hidden;
            LangDe.MouseDoubleClick += async (sender, args) => await ListBoxItem_MouseDoubleClick(sender, args);
            LangEn.MouseDoubleClick += async (sender, args) => await ListBoxItem_MouseDoubleClick(sender, args);
        }

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = e.AddedItems.Cast<ListBoxItem>().FirstOrDefault();
            // Items with no Tag are ignored. A Tag that is not a valid culture name makes the
            // CultureInfo constructor throw.
            if (item?.Tag == null)
                return;
            // Only the thread's formatting culture is set here; resource lookup still changes,
            // because ChangeCulture sets the resources culture directly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(item.Tag.ToString());
            CultureResources.ChangeCulture(Thread.CurrentThread.CurrentCulture);
            // The listener is told only after the resources are refreshed, so it sees the new
            // strings.
            _cultureChangeListener.CultureChanged();
        }

        private async Task ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click only moves on; the language itself is applied in
            // Selector_OnSelectionChanged.
            await _flowNavigator.NextAsync();
        }
    }
}
