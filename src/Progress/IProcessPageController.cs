/*
 * Lets a running process drive its progress page: toggle cancelling, set the percentage and
 * subtext, and obtain a ProgressHandler delegate.
 */
using Configurator.Progress;
using Configurator.UI;

namespace Configurator.Progress
{
    public interface IProcessPageController
    {
        bool CancelEnabled { set; get; }

        /// <param name="zeroToHundred">0 - 100</param>
        void SetProgress(double zeroToHundred);

        void SetProcessSubText(string subText);

        ProgressHandler ProgressHandler { get; }
    }
}
