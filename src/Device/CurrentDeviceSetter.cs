/*
 * Holds the current device and its info, and tells the disconnect handler when that device closes,
 * unless the close went through CloseCurrent without the disconnect event.
 */
using System;
using Configurator.Device.Searching;
using Configurator.UI;

namespace Configurator.Device
{
    public class CurrentDeviceSetter : ICurrentDevice, IDisposable
    {
        private readonly DeviceDisconnectHandler _disconnectHandler;
        public CurrentDeviceSetter(DeviceDisconnectHandler disconnectHandler)
        {
            _disconnectHandler = disconnectHandler;
        }
        public IDevice Device { get; private set; }
        public IDeviceInfo DeviceInfo { get; private set; }
        
        public void InitializeDevice(IDevice device, IDeviceInfo deviceInfo)
        {
            Device = device;
            DeviceInfo = deviceInfo;
            // A device set earlier is neither closed nor detached here.
            device.OnClose += DeviceOnOnClose;
        }

        private void DeviceOnOnClose(object sender, EventArgs e)
        {
            ((IDevice)sender).OnClose -= DeviceOnOnClose;
            Device = null;
            DeviceInfo = null;
            _disconnectHandler.DeviceDisconnected();
        }

        public void Dispose()
        {
            // Disposes the device without detaching the handler or clearing the properties.
            Device?.Dispose();
        }

        public void CloseCurrent(bool withDisconnectEvent = false)
        {
            // If Close throws, the exception is swallowed and Device and DeviceInfo stay set.
            try
            {
                if (Device == null)
                    return;
                // Detaching first keeps Close from reaching DeviceOnOnClose, so no disconnect is
                // reported.
                if (!withDisconnectEvent)
                    Device.OnClose -= DeviceOnOnClose;
                Device.Close();
                Device = null;
                DeviceInfo = null;
            }
            catch (Exception)
            {
                // Ignore
            }
        }
    }
}
