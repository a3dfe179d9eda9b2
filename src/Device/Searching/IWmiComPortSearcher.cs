/*
 * Returns the port names of devices that match a product ID and a vendor ID.
 */
using System.Collections.Generic;

namespace Configurator.Device.Searching
{
    public interface IWmiComPortSearcher
    {
        List<string> SearchForDeviceAndVendor(string pid, string vid);
    }
}
