/*
 * Holds the page now shown and its subtitle, and raises PropertyChanged with the property's name
 * on every assignment so bound views refresh. Values are stored as given, including null.
 */
namespace Configurator.UI {

  using System;
  using System.ComponentModel;
  using System.Windows.Controls;

  public class PageContext : IPageContext, INotifyPropertyChanged {

    public Page CurrentPage {
      get { return _currentPage; }
      set {
        _currentPage = value;
        this.NotifyPropertyChanged();
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string SubTitle {
      get { return _currentSubTitle; }
      set {
        _currentSubTitle = value;
        this.NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// The null check skips raising when no view has subscribed.
    /// </summary>
    private void NotifyPropertyChanged(
      [System.Runtime.CompilerServices.CallerMemberName] String propertyName = "") {
      if (this.PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    private Page _currentPage;

    private String _currentSubTitle;

  }

}
