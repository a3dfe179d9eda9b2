/*
 * Callback for reacting to a change of UI culture.
 */
namespace Configurator.UI.Language
{
    public interface ICultureChangeListener
    {
        void CultureChanged();
    }
}
