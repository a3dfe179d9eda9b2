/*
 * Exposes the process currently running in the UI.
 */
using Configurator.UI;

namespace Configurator.Progress
{
    public interface ICurrentProcess
    {
        IProcess Process { get; }
    }
}
