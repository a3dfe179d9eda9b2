/*
 * Keeps the show and enable state of four navigation buttons (next, previous, language and device)
 * as one visibility field and one flag per button, and raises PropertyChanged so bound views
 * update. Each plain Visibility and Enabled property writes a single field. Each State property
 * reads both fields of its button as one three-way value and writes back through the two plain
 * setters, so every change reaches listeners through those setters.
 */
namespace Configurator.UI {

  using System;
  using System.ComponentModel;
  using System.Windows;

  public class NavigationUIController : INavigationUIController, INotifyPropertyChanged {

    public Visibility NextButtonVisibility {
      get { return _nextButtonVisibility; }
      set {
        _nextButtonVisibility = value;
        // The event is raised on every assignment, even when the value is unchanged, and the
        // caller's member name becomes the property name.
        this.NotifyPropertyChanged();
      }
    }

    public Visibility PreviousButtonVisibility {
      get { return _previousButtonVisibility; }
      set {
        _previousButtonVisibility = value;
        this.NotifyPropertyChanged();
      }
    }

    public Visibility LanguageButtonVisibility {
      get { return _languageButtonVisibility; }
      set {
        _languageButtonVisibility = value;
        this.NotifyPropertyChanged();
      }
    }

    public Visibility DeviceButtonVisibility {
      get { return _deviceButtonVisibility; }
      set {
        _deviceButtonVisibility = value;
        this.NotifyPropertyChanged();
      }
    }

    public bool NextButtonEnabled {
      get { return _nextButtonEnabled; }
      set {
        _nextButtonEnabled = value;
        this.NotifyPropertyChanged();
      }
    }

    public bool PreviousButtonEnabled {
      get { return _previousButtonEnabled; }
      set {
        _previousButtonEnabled = value;
        this.NotifyPropertyChanged();
      }
    }

    public bool LanguageButtonEnabled {
      get { return _languageButtonEnabled; }
      set {
        _languageButtonEnabled = value;
        this.NotifyPropertyChanged();
      }
    }

    public bool DeviceButtonEnabled {
      get { return _deviceButtonEnabled; }
      set {
        _deviceButtonEnabled = value;
        this.NotifyPropertyChanged();
      }
    }

    /// <summary>
    /// Any visibility other than Visible, including Collapsed, reads as Hidden, and the enabled
    /// flag only counts while the button is visible. For example, Visible with the flag false reads
    /// as Disabled.
    /// </summary>
    public NavigationButtonState NextButtonState {
      get {
        if (_nextButtonVisibility != Visibility.Visible) {
          return NavigationButtonState.Hidden;
        } else {
          return _nextButtonEnabled ? NavigationButtonState.Active : NavigationButtonState.Disabled;
        }
      }
      // Only Disabled clears the flag, so Hidden sets Visibility.Hidden and leaves the flag true.
      // A later direct switch to Visible then reads as Active. Each assignment raises two
      // notifications, named after the Visibility and Enabled properties.
      set {
        this.NextButtonVisibility = (value == NavigationButtonState.Hidden)
          ? Visibility.Hidden
          : Visibility.Visible;
        this.NextButtonEnabled = (value != NavigationButtonState.Disabled);
      }
    }

    /// <summary>
    /// This uses the same mapping as NextButtonState, over the previous button's fields.
    /// </summary>
    public NavigationButtonState PreviousButtonState {
      get {
        if (_previousButtonVisibility != Visibility.Visible) {
          return NavigationButtonState.Hidden;
        } else {
          return _previousButtonEnabled ? NavigationButtonState.Active : NavigationButtonState.Disabled;
        }
      }
      set {
        this.PreviousButtonVisibility = (value == NavigationButtonState.Hidden)
          ? Visibility.Hidden
          : Visibility.Visible;
        this.PreviousButtonEnabled = (value != NavigationButtonState.Disabled);
      }
    }

    /// <summary>
    /// This uses the same mapping as NextButtonState, over the language button's fields.
    /// </summary>
    public NavigationButtonState LanguageButtonState {
      get {
        if (_languageButtonVisibility != Visibility.Visible) {
          return NavigationButtonState.Hidden;
        } else {
          return _languageButtonEnabled ? NavigationButtonState.Active : NavigationButtonState.Disabled;
        }
      }
      set {
        this.LanguageButtonVisibility = (value == NavigationButtonState.Hidden)
          ? Visibility.Hidden
          : Visibility.Visible;
        this.LanguageButtonEnabled = (value != NavigationButtonState.Disabled);
      }
    }

    /// <summary>
    /// This uses the same mapping as NextButtonState, over the device button's fields.
    /// </summary>
    public NavigationButtonState DeviceButtonState {
      get {
        if (_deviceButtonVisibility != Visibility.Visible) {
          return NavigationButtonState.Hidden;
        } else {
          return _deviceButtonEnabled ? NavigationButtonState.Active : NavigationButtonState.Disabled;
        }
      }
      set {
        this.DeviceButtonVisibility = (value == NavigationButtonState.Hidden)
          ? Visibility.Hidden
          : Visibility.Visible;
        this.DeviceButtonEnabled = (value != NavigationButtonState.Disabled);
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the name of the calling property, and the null check skips raising
    /// when nothing has subscribed.
    /// </summary>
    private void NotifyPropertyChanged(
      [System.Runtime.CompilerServices.CallerMemberName] String propertyName = "") {
      if (this.PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    /// <summary>
    /// Only the device button starts Hidden. The other visibility fields default to Visible, which
    /// is the enum's zero value, and all flags start false, so the next, previous and language
    /// buttons start out as Disabled.
    /// </summary>
    private bool _deviceButtonEnabled;
    private Visibility _deviceButtonVisibility = Visibility.Hidden;
    private bool _languageButtonEnabled;
    private Visibility _languageButtonVisibility;
    private bool _nextButtonEnabled;
    private Visibility _nextButtonVisibility;
    private bool _previousButtonEnabled;

    private Visibility _previousButtonVisibility;

  }

    public enum NavigationButtonState
    {
        /// <summary>
        /// Button is active and can be clicked
        /// </summary>
        Active = 0,

        /// <summary>
        /// Button is not visible
        /// </summary>
        Hidden = 1,

        /// <summary>
        /// Button is not clickable
        /// </summary>
        Disabled = 2
    }

    public interface INavigationUIController
    {
        NavigationButtonState NextButtonState { get; set; }
        NavigationButtonState PreviousButtonState { get; set; }
        NavigationButtonState LanguageButtonState { get; set; }
        NavigationButtonState DeviceButtonState { get; set; }
    }

}
