/*
 * Switches the UI language by setting the culture of the generated resources class and refreshing
 * the application's "Resources" ObjectDataProvider, so bindings made through it read their strings
 * again.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;

namespace Configurator.UI.Language
{
    public class CultureResources
    {
        private static ObjectDataProvider provider;

        public Configurator.Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }

        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                // Looked up once from the application resources and then cached; FindResource
                // throws if there is no "Resources" entry.
                return provider ?? (provider = (ObjectDataProvider)Application.Current.FindResource("Resources"));
            }
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
            ResourceProvider.Refresh();
        }
    }
}
