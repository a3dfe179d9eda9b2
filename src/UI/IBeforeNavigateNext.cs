/*
 * Async hook run before moving to the next page, receiving CancelEventArgs.
 */
using System.ComponentModel;
using System.Threading.Tasks;

namespace Configurator.UI
{
    public interface IBeforeNavigateNext
    {
        Task BeforeNavigateNextAsync(CancelEventArgs args);
    }
}
