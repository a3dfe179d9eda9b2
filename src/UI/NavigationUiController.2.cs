namespace Configurator.UI
{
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
