/*
 * Navigation contract for the page flow; the main-menu variant adds entry points for the backup,
 * recover and update flows.
 */
using System.Threading.Tasks;

namespace Configurator.UI
{
    public interface IFlowNavigator
    {
        void ChangeDevice();
        void DeviceDisconnect();
        void ChangeLanguage();

        Task NextAsync();
        Task PreviousAsync();
    }

    public interface IMainMenuFlowNavigator : IFlowNavigator
    {
        void StartBackupFlow();
        void StartRecoverFlow();
        void StartUpdateFlow();
    }
}
