/*
 * Returns the backup-file dialog filter in 'name|pattern' form, reading the localized name on
 * every access.
 */
using Configurator.Properties;
using System.Diagnostics.CodeAnalysis;

namespace Configurator.UI
{
    [ExcludeFromCodeCoverage]
    public static class FileDialogFilter
    {
        public static string BackupFileFilter => $"{Resources.TUT_FileDialog_FilterName}|*.h6h2";
    }
}
