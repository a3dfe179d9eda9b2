/*
 * Queries WMI for Plug and Play entities whose device id contains the given VID and PID and whose
 * display name contains "(COM". Each matching name has its port name extracted by a regex, and the
 * port names are returned in the order WMI lists them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Management;
using System.Text.RegularExpressions;

namespace Configurator.Device.Searching
{
    /// <summary>
    /// Finds the COM ports of the USB devices with the given product and vendor id. Windows only,
    /// elsewhere it throws.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WmiComPortSearcher : IWmiComPortSearcher
    {
        /// <summary>
        /// Captures the port from a name such as "USB Serial Device (COM7)", which yields "COM7".
        /// </summary>
        private static readonly Regex ComPort = new Regex(@"\((COM\d+)\)");

        public List<string> SearchForDeviceAndVendor(string pid, string vid)
        {
            var ports = new List<string>();
            // The vid and pid strings go unchanged into the WQL LIKE pattern, and the surrounding
            // % wildcards let them match anywhere inside PNPDeviceID.
            var query = $"SELECT Name FROM Win32_PnPEntity WHERE PNPDeviceID LIKE '%VID_{vid}&PID_{pid}%' AND Name LIKE '%(COM%'";
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                foreach (var device in results)
                {
                    // A missing Name is treated as an empty string, which does not match and so is
                    // skipped.
                    var match = ComPort.Match(device["Name"]?.ToString() ?? string.Empty);
                    if (match.Success)
                    {
                        ports.Add(match.Groups[1].Value);
                    }
                }
            }

            // The list is empty when no entity matches.
            return ports;
        }
    }
}
