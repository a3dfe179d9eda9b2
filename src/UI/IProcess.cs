/*
 * Cancellable async process, started with a progress page controller.
 */
using System.Threading.Tasks;

namespace Configurator.UI
{
    public interface IProcess
    {
        Task StartAsync(Progress.IProcessPageController progressUiController);
        void Cancel();
    }
}
