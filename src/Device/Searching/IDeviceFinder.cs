/*
 * Keeps a list of active devices while searching and reports arrivals and departures through
 * settable callbacks; starting is synchronous, while stopping returns a Task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Configurator.Device.Searching
{
    public interface IDeviceFinder
    {
        IList<IDeviceInfo> ActiveDevices { get; }
        Action<IDeviceInfo> OnDeviceArrived { set; get; }
        Action<IDeviceInfo> OnDeviceLeaved { set; get; }
        void StartSearching();
        Task StopSearching();
        bool IsActive { get; }
    }
}
