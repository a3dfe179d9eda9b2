/*
 * Keeps a live list of compatible devices on serial ports while searching is on. StartSearching
 * runs a background loop that, every 10 ms, lists candidate ports, cancels the checker of any port
 * that vanished, and starts one checker task for each new port, keyed by lower-cased name in
 * _runningScans. Each checker keeps running CheckPort, which creates the device and its API
 * controller, asks the compatibility service about it, records valid devices in _searchResults and
 * raises OnDeviceArrived or OnDeviceLeaved from background threads. _searchResults is guarded by
 * _lockObj and _runningScans by locking on itself, and StopSearching cancels _cts, which every
 * checker's linked token follows.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Device.Api.Version;
using Microsoft.Extensions.Logging;

#nullable enable
namespace Configurator.Device.Searching
{
    public class DeviceFinder : IDeviceFinder, IDisposable
    {
        private readonly DeviceApiControllerFactory _deviceApiControllerFactory;
        private readonly DeviceFactory _deviceFactory;
        private readonly ILogger<DeviceFinder> _logger;
        private readonly IDeviceCompatibilityCheckService _deviceCompatibilityCheckService;
        /// <summary>
        /// Devices that passed a check, keyed by lower-cased port name; an entry stays until a
        /// later check of that port fails.
        /// </summary>
        private readonly Dictionary<string, DeviceInfo> _searchResults;
        private readonly object _lockObj = new object();
        /// <summary>
        /// One cancellation source per port being checked, each linked to _cts so that stopping the
        /// search cancels them all.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _runningScans = new Dictionary<string, CancellationTokenSource>();
        private readonly IWmiComPortSearcher _wmiComPortSearcher;
        
        public DeviceFinder(DeviceApiControllerFactory deviceApiControllerFactory, DeviceFactory deviceFactory, IWmiComPortSearcher wmiComPortSearcher, ILogger<DeviceFinder> logger, IDeviceCompatibilityCheckService deviceCompatibilityCheckService)
        {
            _deviceApiControllerFactory = deviceApiControllerFactory;
            _deviceFactory = deviceFactory;
            _wmiComPortSearcher = wmiComPortSearcher;
            _logger = logger;
            _deviceCompatibilityCheckService = deviceCompatibilityCheckService;
            _searchResults = new Dictionary<string, DeviceInfo>();
        }

        public Action<IDeviceInfo>? OnDeviceArrived { get; set; }
        public Action<IDeviceInfo>? OnDeviceLeaved { get; set; }

        /// <summary>
        /// True from StartSearching until StopSearching clears the task; cancelling the token alone
        /// does not reset it.
        /// </summary>
        public bool IsActive => _searchTask != null;


        public IList<IDeviceInfo> ActiveDevices
        {
            get
            {
                lock (_lockObj)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while
                    // checkers add or remove entries.
                    return _searchResults.Values.Cast<IDeviceInfo>().ToList();
                }
            }
        }

        public void StartSearching()
        {
            // A second start without a stop throws rather than running two scanning loops over the
            // same dictionaries.
            if (_searchTask != null)
                throw new Exception("Search already running");

            lock (_runningScans)
            {
                _runningScans.Clear();
            }

            lock (_lockObj)
            {
                _searchResults.Clear();
            }

            _cts = new CancellationTokenSource();

            // task controlling the scanning of the serial ports
            _searchTask = Task.Run(async () =>
            {
                while (true)
                {
                    if (_cts.IsCancellationRequested)
                        break;

                    List<string> ports;
                    try
                    {
                        // scan for available ports
                        ports = _wmiComPortSearcher.SearchForDeviceAndVendor(Constants.PID, Constants.VID);
                    }
                    catch (Exception ex)
                    {
                        // If the WMI lookup fails, every serial port name on the machine becomes a
                        // candidate, so ports of unrelated hardware are probed too.
                        ports = System.IO.Ports.SerialPort.GetPortNames().ToList();
                        _logger.LogWarning(ex, "Cannot search for PID and VID in WMI.");
                    }
                    
                    lock (_runningScans)
                    {
                        // cancel no longer existing ports
                        foreach (var runningScansKey in _runningScans.Keys.ToList())
                        {
                            // Names are compared case-insensitively because keys are stored
                            // lower-cased while the port list may use other casing; for example,
                            // key com3 survives when COM3 is listed.
                            if (!ports.Any(x => x.Equals(runningScansKey, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                // Cancelling stops that port's checker, and dropping the entry
                                // lets the port get a fresh checker if it reappears.
                                _runningScans[runningScansKey].Cancel();
                                _runningScans.Remove(runningScansKey);
                            }
                        }
                    }

                    foreach (var port in ports)
                    {
                        if (_cts.IsCancellationRequested)
                            break;

                        lock (_runningScans)
                        {
                            // A port that already has a checker is skipped, so this loop starts at
                            // most one checker per port name.
                            if (_runningScans.ContainsKey(port.ToLower()))
                                continue;
                        }

                        _logger.LogDebug("Start checking task for port {port}", port);
                        var checkCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);
                        Task.Run(async () =>
                        {
                            try
                            {
                                while (!checkCts.IsCancellationRequested)
                                {
                                    if (checkCts.IsCancellationRequested)
                                        break;

                                    // CheckPort returns once the device is valid, so this loop
                                    // calls it again and thereby keeps re-checking a known device;
                                    // a later failed check removes it and raises OnDeviceLeaved.
                                    await CheckPort(port, checkCts.Token);
                                }
                            }
                            catch (TaskCanceledException)
                            {
                                // do not rethrow
                            }
                            finally
                            {
                                lock (_runningScans)
                                {
                                    // The entry is removed only if it still belongs to this
                                    // checker, so an older checker finishing does not unregister a
                                    // newer one for the same port.
                                    if (_runningScans.TryGetValue(port.ToLower(), out var running) && running == checkCts)
                                    {
                                        _runningScans.Remove(port.ToLower());
                                    }
                                }
                                checkCts.Dispose();
                            }
                        }, checkCts.Token);
                        lock (_runningScans)
                        {
                            _runningScans.Add(port.ToLower(), checkCts);
                        }
                    }

                    // The short delay paces the polling of the port list between passes.
                    await Task.Delay(10);
                }
            });

            _logger.LogInformation("Device finder started");
        }

        public async Task StopSearching()
        {
            _cts?.Cancel();
            if (_searchTask != null)
            {
                // Only the scanning loop is awaited; the port checkers see the cancellation
                // through their linked tokens and end on their own.
                await _searchTask;
            }

            _cts?.Dispose();
            _cts = null;
            _searchTask = null;
            _logger.LogInformation("Device finder stopped");
        }

        public void Dispose()
        {
            // Cancels and releases the search token without awaiting the loop or clearing
            // _searchTask.
            _cts?.Cancel();
            _cts?.Dispose();
        }

        /// <summary>
        /// Mutable record shared with subscribers through IDeviceInfo; Status and Version are
        /// overwritten on every recheck of the same port.
        /// </summary>
        internal class DeviceInfo : IDeviceInfo
        {
            public DeviceInfo()
            {
            }

            public IDevice? Device { get; set; }
            public VersionInfo? Version { get; set; }
            public IDeviceApiController? Api { get; set; }
            public DeviceStatus Status { get; set; }
        }

        private CancellationTokenSource? _cts;
        private Task? _searchTask;

        /// <summary>
        /// Loops until the port holds a valid device or the token is cancelled. A port with no
        /// entry gets a new device and API controller on each pass, and they are stored only once
        /// the check passes, so a port that keeps failing is probed with a fresh device each time.
        /// Any exception is logged and swallowed, and the caller then starts CheckPort again.
        /// </summary>
        private async Task CheckPort(string port, CancellationToken ct)
        {
            try
            {
                _logger.LogTrace("Start checking port {port}", port);
                while (!ct.IsCancellationRequested)
                {
                    // only check fresh devices
                    var newDevice = false;
                    DeviceInfo? di;
                    lock (_lockObj)
                    {
                        if (!_searchResults.TryGetValue(port.ToLower(), out di))
                        {
                            var dev = _deviceFactory.Create(port);
                            di = new DeviceInfo
                            { 
                                Device = dev, 
                                Api = _deviceApiControllerFactory.CreateApiController(dev)
                            };
                            newDevice = true;
                        }
                    }

                    // Runs outside the lock because the check talks to the device and awaits its
                    // replies.
                    var res = await _deviceCompatibilityCheckService.CheckDevice(di.Device, di.Api).ConfigureAwait(false);
                    di.Status = res.Status;
                    di.Version = res.Version;
                    if (res.Status == Searching.DeviceStatus.Invalid)
                    {
                        _logger.LogTrace("Port {port} is not valid device", port);
                        // Invalid devices are disposed whether they are new or known, so a known
                        // entry's device is released before the entry is removed.
                        di.Device?.Dispose();
                        if (!newDevice)
                        {
                            // With the entry gone, the next pass finds nothing for this port and
                            // builds a fresh device, while subscribers receive the info of the
                            // disposed one.
                            lock(_lockObj)
                                _searchResults.Remove(port.ToLower());
                            _logger.LogTrace("Triggering DeviceLeaved event for port {port}", port);
                            OnDeviceLeaved?.Invoke(di);
                            di = null;
                        }
                    }
                    else
                    {
                        _logger.LogDebug("Port {port} is valid device", port);
                        // When the whole search is stopping, a newly valid device is neither
                        // recorded nor announced.
                        if (_cts?.Token.IsCancellationRequested == true)
                            break; // no need to fire event, it will be stopped soon
                        
                        // A known device that passes again raises no event; only its Status and
                        // Version were refreshed above.
                        if (newDevice)
                        {
                            lock (_lockObj)
                                _searchResults.Add(port.ToLower(), di);

                            _logger.LogTrace("Triggering DeviceArrived event for port {port}", port);
                            OnDeviceArrived?.Invoke(di);
                        }

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.LogCritical(e, "Cannot analyze serial port {port}", port);
            }
        }
    }
}
