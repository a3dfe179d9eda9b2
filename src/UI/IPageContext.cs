/*
 * Bindable page state, holding the current WPF Page and subtitle, with change notification.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Configurator.UI
{
    public interface IPageContext : INotifyPropertyChanged
    {
        Page CurrentPage { get; set; }

        string SubTitle { get; set; }
    }
}
