/*
 * Holds the process passed to SetProcess; Process is null until the first call and is replaced on
 * each later call.
 */
using System;

namespace Configurator.Progress
{
    public class CurrentProcessSetter : ICurrentProcess
    {
        public void SetProcess(Configurator.UI.IProcess process)
        {
            Process = process;
        }
        public Configurator.UI.IProcess Process { get; private set; }
    }
}
