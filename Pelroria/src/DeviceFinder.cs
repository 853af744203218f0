using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Net.NetworkInformation;
using Pelroria.RP1210.Communication;
using Pelroria.Network;
using Pelroria.Windows.Forms;

namespace Pelroria
{
    /// <summary>
    /// Searches USB, Bluetooth and every usable network interface for adapters and returns them in
    /// one list. The USB event watcher is static, so a plug-in event counts for every instance.
    /// </summary>
    public class DeviceFinder
    {
        #region <variables>

        /// <summary>
        /// A named system mutex, so broadcast searches are serialized across processes as well as
        /// threads. Both network searches wait up to 10 seconds for it.
        /// </summary>
        private readonly Mutex _mtxAdapterSearch;
        /// <summary>
        /// Shared by FindLocalDevices, FindFavoriteDevices and DiscoverDevices. It is only valid
        /// while the mutex is held, because each search replaces and releases it.
        /// </summary>
        private Socket _socket;
        private readonly int _oemId;
        private readonly string _bluetoothDeviceNamePrefix;
        private string _vendorID;
        private readonly IFavoritesManager _favoritesManager;
        private List<NetworkAdapterInfo> _lstAdapterInfoList = new List<NetworkAdapterInfo>();
        private DeviceInfo _connectedUSBDevice;

        // this is static to ensure it is the same across all instances.
        private static ManagementEventWatcher _usbPluggedInWatcher;
        /// <summary>
        /// Incremented on the WMI event thread and read on the search thread. It is volatile so the
        /// search sees the latest count.
        /// </summary>
        private static volatile int _usbPluggedInCounter;
        /// <summary>
        /// Starts at -1 so it can never equal the counter, even when the counter is 0. The first
        /// USB check therefore always queries the adapter.
        /// </summary>
        private int _lastHandledUsbEventCount = -1;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oemId">OEM id of the adapters to report</param>
        /// <param name="bluetoothDeviceNamePrefix">Name prefix of Bluetooth adapters</param>
        /// <param name="rp1210VendorId">RP1210 vendor id</param>
        /// <param name="manager">Favorites manager</param>
        public DeviceFinder(int oemId, string bluetoothDeviceNamePrefix, string rp1210VendorId, IFavoritesManager manager)
        {
            // Passing false means the mutex is not owned on creation. Every instance opens the
            // same named mutex.
            _mtxAdapterSearch = new Mutex(false, "AdapterSearchMutex");
            _oemId = oemId;
            _bluetoothDeviceNamePrefix = bluetoothDeviceNamePrefix;
            _vendorID = rp1210VendorId;
            _favoritesManager = manager;

            // Only the first instance creates and starts the watcher. Later instances reuse it, so
            // events are counted once.
            if (_usbPluggedInWatcher == null)
            {
                // WITHIN 2 asks WMI to poll for new Plug and Play entities every 2 seconds. A
                // plug-in can therefore be seen up to about 2 seconds late.
                _usbPluggedInWatcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM __InstanceCreationEvent " + " WITHIN 2 WHERE TargetInstance ISA 'Win32_PnPEntity'"));
                _usbPluggedInWatcher.EventArrived += new EventArrivedEventHandler(PluggedInWatcher_EventArrived);
                _usbPluggedInWatcher.Start();
            }

        }



        /// <summary>
        /// This function uses NetworkInterface.GetAllNetworkInterfaces() to get the all the information
        /// On the interfaces and add them to the adapter list.
        /// </summary>
        private void InitNetworkInterfaceList()
        {
            StringBuilder buf = new StringBuilder();
            List<NetworkInterface> nicList = new List<NetworkInterface>();
            // Cleared first so interfaces that went away since the last search are not searched
            // again.
            _lstAdapterInfoList.Clear();

            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            nicList.AddRange(NetworkInterface.GetAllNetworkInterfaces());

            buf.Append($"Interface information for {properties.HostName}.{properties.DomainName}");
            buf.AppendLine();
            buf.Append($"  Operating System......................... : {Environment.OSVersion}");
            buf.AppendLine();
            buf.Append($"  Number of interfaces .................... : {nicList.Count}");
            buf.AppendLine();
            try
            {
                // If the host name cannot be resolved, this throws. The catch below still writes
                // the partial report and shows an error box, and the adapter list stays empty.
                IPHostEntry ipHostEntry = Dns.GetHostEntry(properties.HostName);
                foreach (NetworkInterface nic in nicList)
                {
                    NetworkAdapterInfo nai = new NetworkAdapterInfo(nic);
                    IPInterfaceProperties ipprops = nic.GetIPProperties();

                    buf.AppendLine();
                    buf.AppendLine(nic.Description);
                    buf.AppendLine(string.Empty.PadLeft(nic.Description.Length, '='));
                    buf.AppendLine($"  Interface Name .......................... : {nic.Name}");
                    buf.AppendLine($"  Interface Type .......................... : {nic.NetworkInterfaceType}");
                    string niceMacAddress = "0:0:0:0:0:0";
                    try
                    {
                        byte[] macBytes = nic.GetPhysicalAddress().GetAddressBytes();
                        // Only 6-byte addresses are formatted, as for example "0A:1B:2C:3D:4E:5F".
                        // Any other length or a failure keeps the all-zero placeholder.
                        if ((macBytes != null) && (macBytes.GetLength(0) == 6))
                        {
                            niceMacAddress = $"{macBytes[0]:X02}:{macBytes[1]:X02}:{macBytes[2]:X02}:{macBytes[3]:X02}:{macBytes[4]:X02}:{macBytes[5]:X02}";
                        }
                    }
                    catch { }
                    buf.AppendLine($"  Physical Address ........................ : {niceMacAddress}");
                    buf.AppendLine($"  Operational Status ...................... : {nic.OperationalStatus}");

                    // Interfaces that are not up are reported but never searched.
                    if (nic.OperationalStatus == OperationalStatus.Up)
                    {
                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        {
                            buf.AppendLine();
                            buf.AppendLine("  This interface was identified as a Loopback (ignored).");
                            continue;
                        }

                        if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                        {
                            buf.AppendLine();
                            buf.AppendLine("  This interface was identified as a Tunnel (ignored).");
                            continue;
                        }
                        try
                        {
                            if (ipprops.UnicastAddresses.Count > 0)
                            {
                                string label = "  IP Address .............................. : ";
                                foreach (UnicastIPAddressInformation uni in ipprops.UnicastAddresses)
                                {
                                    buf.AppendLine($"{label}{uni.Address}");
                                    // After the first line the label becomes blanks of the same
                                    // length, so further addresses line up under the first value.
                                    label = string.Empty.PadLeft(label.Length, ' ');
                                }
                            }
                            else
                            {
                                buf.AppendLine("  IP Address .............................. : No Unicast Address Detected");
                            }
                        }
                        catch
                        {
                            buf.AppendLine("  IP Address .............................. : No Unicast Address Detected");
                        }

                        string versions = string.Empty;

                        // All of these properties are updated in real time.
                        if (nic.Supports(NetworkInterfaceComponent.IPv4))
                        {
                            versions = "IPv4";
                        }

                        if (nic.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            if (versions.Length > 0)
                            {
                                versions += " ";
                            }
                            versions += "IPv6";
                        }
                        buf.AppendLine($"  IP Version .............................. : {versions}");
                        buf.AppendLine($"  DNS Suffix .............................. : {ipprops.DnsSuffix}");

                        if (nic.Supports(NetworkInterfaceComponent.IPv4))
                        {
                            IPv4InterfaceProperties ipv4 = ipprops.GetIPv4Properties();

                            buf.AppendLine($"  DHCP Enabled............................. : {ipv4.IsDhcpEnabled}");

                            if (ipv4.IsDhcpEnabled)
                            {
                                IPAddressCollection dhcpServer = ipprops.DhcpServerAddresses;
                                if (dhcpServer.Count > 0)
                                {
                                    string label = "  DHCP Servers ............................ : ";
                                    foreach (IPAddress add in dhcpServer)
                                    {
                                        buf.AppendLine($"{label}{add}");
                                        label = string.Empty.PadLeft(label.Length, ' ');
                                    }
                                }
                            }

                            if (ipprops.IsDynamicDnsEnabled)
                            {
                                IPAddressCollection dnsServers = ipprops.DnsAddresses;
                                if (dnsServers.Count > 0)
                                {
                                    string label = "  DNS Servers ............................. : ";
                                    foreach (IPAddress dns in dnsServers)
                                    {
                                        buf.AppendLine($"{label}{dns}");
                                        label = string.Empty.PadLeft(label.Length, ' ');
                                    }
                                }
                            }

                            buf.AppendLine($"  MTU...................................... : {ipv4.Mtu}");
                            if (ipv4.UsesWins)
                            {
                                IPAddressCollection winServers = ipprops.WinsServersAddresses;
                                if (winServers.Count > 0)
                                {
                                    string label = "  WINS Servers ............................ : ";
                                    foreach (IPAddress wins in winServers)
                                    {
                                        if (!wins.ToString().Equals("0.0.0.0"))
                                        {
                                            buf.AppendLine($"{label}{wins}");
                                            label = string.Empty.PadLeft(label.Length, ' ');
                                        }
                                    }
                                }
                            }
                        }
                        buf.AppendLine($"  DNS Enabled ............................. : {ipprops.IsDnsEnabled}");
                        buf.AppendLine($"  Dynamically Configured DNS .............. : {ipprops.IsDynamicDnsEnabled}");

                        // This gate requires version 5.1 or later.
                        if ((Environment.OSVersion.Platform == PlatformID.Win32NT) &&
                            (Environment.OSVersion.Version >= new Version(5, 1)))
                        {
                            buf.AppendLine($"  Receive Only ............................ : {nic.IsReceiveOnly}");
                            buf.AppendLine($"  Multicast ............................... : {nic.SupportsMulticast}");
                        }

                        if (!string.IsNullOrEmpty(nai.HardwareAddress))
                        {
                            // nai.Index becomes the position of the matching IPv4 entry in the
                            // host's DNS address list. It stays -1 when no entry matches, and then
                            // the interface is dropped.
                            for (int ii = 0; ii < ipHostEntry.AddressList.Length; ii++)
                            {
                                if (ipHostEntry.AddressList[ii].AddressFamily == AddressFamily.InterNetwork && ipHostEntry.AddressList[ii].Equals(nai.IPAddress))
                                {
                                    nai.Index = ii;
                                    break;
                                }
                            }

                            if (nai.Index != -1)
                            {
                                // add only interfaces that have a valid ip address.
                                _lstAdapterInfoList.Add(nai);
                            }

                        }
                    }


                }
                buf.AppendLine();
                buf.AppendLine($"  Found {_lstAdapterInfoList.Count} active Network Connection(s).");
                WriteDiag(buf.ToString());
            }
            catch (Exception ex)
            {
                WriteDiag(buf.ToString());
                string msg = "Error initializing network interfaces:" + Environment.NewLine + ex.Message;
                WriteDiag(msg);
                MessageBox.Show(msg, "Interface", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Matches on Wi-Fi hardware address only. Two replies from the same adapter count as one
        /// device.
        /// </summary>
        private bool InDeviceList(DeviceInfo info, IEnumerable<DeviceInfo> list)
        {
            return list.Any(d => info.WiFiHardwareAddress == d.WiFiHardwareAddress);
        }

        // the wired devices may show up over multiple interfaces
        private bool AddDeviceToAllAdaptersDeviceList(DeviceInfo deviceSettings, ref List<DeviceInfo> list)
        {
            bool found = false;
            bool added = false;

            for (int i = 0; i < list.Count; i++)
            {
                if (deviceSettings.WiFiHardwareAddress == list[i].WiFiHardwareAddress)
                {
                    found = true;
                    // anything else is not important since it has already been found previously and will show all the same values and not change the status but the ranges
                    if (deviceSettings.OnlineStatus == OnlineStatus.Online && list[i].OnlineStatus != OnlineStatus.Online)
                    {
                        list[i] = deviceSettings;
                    }
                    break;
                }
            }// rof

            if (!found)
            {
                list.Add(deviceSettings);
                added = true;
            }// fi

            return added;
        }

        //What are we doing here?  (this method should return a list of all devices found for the Search Window)
        //  1) Get a list of available adapters (at the application level this is only because we already need this info, and hopefully it will not slow down the app while it searches for devices.)
        //         NOTE: Sometimes the first time we search for adapters, adapters don't show up and will show up later (even when an adapter has previously been connected we have seen this happen)
        //  2) Search for available devices
        //         NOTE: Devices already connected will not show up!
        //  3) Return a list of all the devices found
        public async Task<List<DeviceInfo>> FindThread(RP1210Impl rp1210)
        {
            var adapters = new List<DeviceInfo>(); // the result
            var completeDeviceList = new List<DeviceInfo>();
            int newAdaptersFound = 0;
            int totalSearchCount = 0;

            WriteDiag("Search Started....");

            // USB Connection Gets a Priority
            await FindConnectedUSBDeviceAsync(rp1210);

            if (_connectedUSBDevice != null)
            {
                completeDeviceList.Add(_connectedUSBDevice);
            }

            // GET ALL THE NETWORK ADAPTERS FROM NIC and POPULATE _lstAdapterInfoList
            InitNetworkInterfaceList();
            if (_lstAdapterInfoList.Count > 0)
            {
                WriteDiag("  Searching Network Connection(s) for adapters:");
            }

            // IF BLUETOOTH IS ENABLED and we have a device name then search for devices ... if a device is paired and remembered, and there is an adapter as well
            if (!string.IsNullOrEmpty(_bluetoothDeviceNamePrefix))
            {
                List<BluetoothRadio> RadiosPresent = BluetoothRadio.FindAllRadios();
                try
                {
                    foreach (var rad in RadiosPresent)
                    {
                        // Bluetooth discovery exceptions are swallowed. A missing or unusable
                        // radio must not stop the network search.
                        foreach (var btd in rad.FindAllDevices(false, false, true, false, false, 5))
                        {
                            if (btd != null && btd.Name.Contains(_bluetoothDeviceNamePrefix))
                            {
                                var btdevice = new DeviceInfo();
                                btdevice.OEMID = _oemId;
                                btdevice.OnlineStatus = OnlineStatus.Bluetooth;
                                btdevice.WirelessMode = AdapterWirelessMode.Bluetooth;
                                btdevice.DeviceName = btd.Name;
                                btdevice.BluetoothHardwareAddress = btd.AddressString;
                                btdevice.BluetoothPaired = btd.Remembered;
                                completeDeviceList.Add(btdevice);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                } // for now we will just eat all exceptions since on Bluetooth being a nice to have and may not exist or may not be usable
                finally
                {
                    // Every radio is disposed here, even when discovery throws part-way.
                    foreach (var rad in RadiosPresent)
                    {
                        rad.Dispose();
                    }
                }
            }

            // SEARCH ALL DEVICES ON ALL NETWORKS
            // 1) UniCast all adapters on this network to find local devices
            // 2) UniCast all favorites on this network to find remote devices
            string[] favorites = _favoritesManager.LoadFavorites().ToArray();

            foreach (var nic in _lstAdapterInfoList)
            {
                WriteDiag($"    Searching interface {nic.Description}");

                var discoveredDevices = FindLocalDevices(nic);
                discoveredDevices.AddRange(FindFavoriteDevices(nic, favorites));

                // now that we have found an adapter, we have a wireless. So find all of the other nics in our list with the same mac address and fill in the details on the
                // instance of this wireless device with all of the application based information.
                var addedCount = discoveredDevices
                                                .Count(device => AddDeviceToAllAdaptersDeviceList(device, ref completeDeviceList));

                totalSearchCount += addedCount; // this is just for tracking statistics

            } //rof

            // Make sure we only return adapters that are of the current OEM or Unreachable
            foreach (DeviceInfo device in completeDeviceList)
            {
                // Unreachable favourites are kept whatever OEM they report, so they stay visible
                // in the list.
                if ((device.OnlineStatus == OnlineStatus.Unreachable) || (device.OEMID == _oemId))
                {
                    adapters.Add(device);
                    newAdaptersFound++;
                }
            }// rof

            WriteDiag($"  Found: {totalSearchCount} compatible device(s), {newAdaptersFound} adapter(s).");
            WriteDiag("Search Finished.");
            WriteDiag(string.Empty.PadLeft(80, '=') + Environment.NewLine);

            return adapters;
        }



        /// <summary>
        /// Used to find an RP1210 device if attached to a USB port.  If a USB device is found the wireless
        /// parameters will be read and that adapter will be added to the adapter list.
        /// </summary>
        public async Task FindConnectedUSBDeviceAsync(RP1210Impl rp1210)
        {
            // every time a usb adapter gets plugged in a static counter is increased
            var usbPluggedInCounter = _usbPluggedInCounter;
            try
            {
                if (_lastHandledUsbEventCount == usbPluggedInCounter)
                {
                    // check if the USB device is still there (in case it did not fire the plugged off counter)
                    if(!IsAdapterConnectedViaUsb())
                    {
                        //forget about the device and return nothing new
                        _connectedUSBDevice = null;
                    }// fi

                    return;
                }// fi

                // description: this code below will come up faster when there is no device, and slower when there is one 

                // retrieve the wireless parameters for the USB device
                var setting = await DLA3WirelessHelpers.GetConfigurationAsync(rp1210);//this is only read if there is a usb device anyway

                // The count is marked handled only after the configuration read succeeds. A failed
                // read with the device still present is retried on the next search.
                _lastHandledUsbEventCount = usbPluggedInCounter;

                DLA3WirelessHelpers.ReadWirelessModuleMacAddressAndVersionInfo(rp1210, out _, out var wifiMacAddress, out var wifiDriverVersion, out var wirelessFirmwareVersion, out var bluetoothMacAddress, out var bluetoothDriverVersion);

                _connectedUSBDevice = new DeviceInfo();
                _connectedUSBDevice.OEMID = _oemId;
                _connectedUSBDevice.OnlineStatus = OnlineStatus.Usb;
                // Any security type other than Disabled or Bluetooth is treated as Wi-Fi.
                switch (setting.SecurityType)
                {
                    case SecurityType.Disabled:
                        _connectedUSBDevice.WirelessMode = AdapterWirelessMode.Disabled;
                        break;
                    case SecurityType.Bluetooth:
                        _connectedUSBDevice.WirelessMode = AdapterWirelessMode.Bluetooth;
                        break;
                    default:
                        _connectedUSBDevice.WirelessMode = AdapterWirelessMode.WiFi;
                        break;
                }
                _connectedUSBDevice.Settings = setting;
                _connectedUSBDevice.DeviceName = setting.DeviceName;
                _connectedUSBDevice.WirelessFirmwareVersion = wirelessFirmwareVersion;
                _connectedUSBDevice.BluetoothHardwareAddress = bluetoothMacAddress;
                _connectedUSBDevice.BluetoothDriverVersion = bluetoothDriverVersion;//device driver version
                _connectedUSBDevice.WiFiHardwareAddress = wifiMacAddress;
                _connectedUSBDevice.WiFiDriverVersion = wifiDriverVersion;
            }
            catch (Exception)
            {
                // check if the USB device is still there (in case it did not fire the plugged off counter)
                if (!IsAdapterConnectedViaUsb())
                {
                    _connectedUSBDevice = null;
                    // The count is marked handled only when the device is really gone, so an
                    // absent adapter is not queried again until a new plug-in event arrives.
                    _lastHandledUsbEventCount = usbPluggedInCounter;
                }
            }
        }

        private bool IsAdapterConnectedViaUsb()
        {
            // The product id depends on the configured RP1210 vendor id. Matching uses a LIKE
            // substring on the Plug and Play DeviceID.
            var deviceId = _vendorID == "CIL8R32" ? "VID_35AC&PID_0001" : "VID_35AC&PID_0000";

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_PnPEntity" + " Where DeviceID like '%" + deviceId + "%'"))
            {
                using (ManagementObjectCollection mbs = searcher.Get())
                {
                    foreach (var item in mbs)
                    {
                        // Each returned object is disposed, and the collection Count is read
                        // afterwards.
                        item?.Dispose();
                    }
                    return mbs.Count > 0;
                }
            }
        }

        /// <summary>
        /// Trace hook for byte streams; it currently writes nothing.
        /// </summary>
        /// <param name="data">data to print</param>
        /// <param name="strHeader">header strin to print before bytes</param>
        public void TraceBytes(byte[] data, string strHeader)
        {
        }

        /// <summary>
        /// Broadcasts a discovery request from this interface's address and collects the replies.
        /// While the named mutex is held, _socket belongs to this call. When the mutex is not
        /// obtained within 10 seconds, a warning is shown and an empty list is returned.
        /// </summary>
        private List<DeviceInfo> FindLocalDevices(NetworkAdapterInfo nic)
        {
            List<DeviceInfo> discoveredDevices = new List<DeviceInfo>();

            if (!_mtxAdapterSearch.WaitOne(10000, false))
            {
                MessageBox.Show("Network interface is not responding.", "Not Responding", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return discoveredDevices;
            }

            try
            {
                try
                {
                    // Any failure leaves _socket null. CreateUdpSocket returns null itself on bind
                    // errors.
                    _socket = CreateUdpSocket(nic.IPAddress, 0, true);
                }
                catch (Exception)
                {
                }
                if (_socket == null)
                {
                    WriteDiag("      Unable to create socket for " + nic.Description);
                    return discoveredDevices;
                }

                discoveredDevices = DiscoverDevices(nic, IPAddress.Broadcast);
            }
            catch (SocketException ex)
            {
                WriteDiag("  Socket Exception " + ex.Message);
            }
            catch (Exception ex)
            {
                WriteDiag("  Exception: " + ex.Message);
            }
            finally
            {
                // Released in finally so the socket and the mutex are freed on every path,
                // including the early return.
                ReleaseSocket(_socket);
                _mtxAdapterSearch.ReleaseMutex();
            }

            return discoveredDevices;
        }

        // takes a fixed length array 
        private List<DeviceInfo> FindFavoriteDevices(NetworkAdapterInfo nic, string[] favoriteList)
        {
            List<DeviceInfo> discoveredList = new List<DeviceInfo>();

            if (favoriteList == null || favoriteList.Length == 0)
            {
                return discoveredList;
            }

            if (!_mtxAdapterSearch.WaitOne(10000, false))
            {
                MessageBox.Show("Network interface is hung.", "Hung", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return discoveredList;
            }
            try
            {
                try
                {
                    // No broadcast option is set, because favourites are unicast.
                    _socket = CreateUdpSocket(nic.IPAddress, 0, false);
                }
                catch (Exception)
                {
                }
                if (_socket == null)
                {
                    WriteDiag($"      Unable to create socket for {nic.IPAddress}");
                    return discoveredList;
                }
                foreach (string entry in favoriteList)
                {
                    // A malformed favourite is skipped, and the others are still searched.
                    if (IPAddress.TryParse(entry, out IPAddress favorite))
                        discoveredList.AddRange(DiscoverDevices(nic, favorite));
                }

            }
            catch (SocketException ex)
            {
                WriteDiag("  Socket Exception " + ex.Message);
            }
            catch (Exception ex)
            {
                WriteDiag("  Exception: " + ex.Message);
            }
            finally
            {
                ReleaseSocket(_socket);
                _mtxAdapterSearch.ReleaseMutex();
            }

            return discoveredList;
        }

        /// <summary>
        /// Sends one request and then reads replies until none arrives within the poll timeout. The
        /// result has each Wi-Fi hardware address at most once.
        /// </summary>
        private List<DeviceInfo> DiscoverDevices(NetworkAdapterInfo nic, IPAddress remoteAddress)
        {
            var discoveredDevices = new List<DeviceInfo>();
            // Socket.Poll takes microseconds, so this is a 2 second quiet period. The search for
            // one address lasts at least 2 seconds, plus 2 seconds after the last reply.
            int pollTimeoutMicroseconds = 2000000;
            byte[] initMessage = new byte[4]; // this might be ok with just one byte, but 4 was in the original mfg code

            EndPoint remoteEndPoint = new IPEndPoint(remoteAddress, 30718);

            initMessage[0] = 0;
            initMessage[1] = 0;
            initMessage[2] = 0;
            initMessage[3] = 0xF6;

            try
            {
                if (_socket == null)
                {
                    // Throwing here sends the failure to the shared diagnostics path.
                    throw new SocketException();
                }
                _socket.SendTo(initMessage, remoteEndPoint);
                TraceBytes(initMessage, "(" + ((IPEndPoint)remoteEndPoint).Address + ") " + "Tx: ");
            }
            catch (Exception ex)
            {
                WriteDiag("      Unable to send message to remote endpoint " + remoteEndPoint);
                WriteDiag("      Exception: " + ex.Message);
            }

            for (; ; )
            {
                try
                {
                    if (_socket == null)
                    {
                        throw new SocketException();
                    }

                    if (!_socket.Poll(pollTimeoutMicroseconds, SelectMode.SelectRead))
                    {
                        break;
                    }

                    byte[] rxdata = new byte[8192];
                    EndPoint rxRemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    int bytesReceived = _socket.ReceiveFrom(rxdata, ref rxRemoteEndPoint);
                    if (bytesReceived > 0)
                    {
                        byte[] received = new byte[bytesReceived];
                        Array.Copy(rxdata, received, bytesReceived);
                        TraceBytes(received, $"({((IPEndPoint)rxRemoteEndPoint).Address}) Rx ({bytesReceived:D4}): ");
                    }

                    // 78 bytes is the minimum fixed part that DeviceInfoFromDiscoveryData reads: 2
                    // header bytes, 4 OEM, 6 MAC, 33 name and 33 driver version, so 2+4+6+33+33 =
                    // 78. The firmware string is read from the rest of the 8192-byte buffer.
                    if (bytesReceived >= 78 && rxdata[0] == 0 && rxdata[1] == 0xF7)
                    {
                        DeviceInfo info = DeviceInfoFromDiscoveryData(rxdata);

                        // check that the found device is within the adapter's subnet, if not then mark it as unreachable
                        // when the device is favorited.
                        if (!IsAddressWithinSubnet(nic, ((IPEndPoint)rxRemoteEndPoint).Address))
                        {
                            info.OnlineStatus = OnlineStatus.Unreachable;
                        }

                        if (!InDeviceList(info, discoveredDevices))
                        {
                            discoveredDevices.Add(info);
                            WriteDiag($"      Valid Response From {rxRemoteEndPoint} {info.WiFiHardwareAddress}");
                        }
                    }// fi
                    else
                    {
                        WriteDiag($"      Invalid Response From {rxRemoteEndPoint}");
                    }
                }
                catch (SocketException we)
                {
                    // Exceptions do not end the loop. Only a poll timeout ends it.
                    WriteDiag("  In Search Loop: Exception " + we.Message);
                }
                catch (Exception we)
                {
                    WriteDiag("  In Search Loop: Exception " + we.Message);
                }
            }

            return discoveredDevices;
        }

        /// <summary>
        /// Two addresses are in the same subnet when both, ANDed with the interface mask, give the
        /// same network address.
        /// </summary>
        private bool IsAddressWithinSubnet(NetworkAdapterInfo nic, IPAddress addr)
        {
            IPAddress nicNetwork;
            IPAddress addrNetwork;

            nicNetwork = MaskedAddress(nic.Subnet, nic.IPAddress);
            addrNetwork = MaskedAddress(nic.Subnet, addr);
            return nicNetwork.Equals(addrNetwork);
        }

        /// <summary>
        /// The AND is symmetric, so the two arguments may be given in either order. When the byte
        /// lengths differ, for example IPv4 against IPv6, the first address is returned unmasked
        /// and the comparison fails.
        /// </summary>
        private IPAddress MaskedAddress(IPAddress addr, IPAddress mask)
        {
            byte[] addrBytes = addr.GetAddressBytes();
            BitArray address = new BitArray(addrBytes);
            BitArray maskArray = new BitArray(mask.GetAddressBytes());

            if (address.Length == maskArray.Length)
            {
                address.And(maskArray).CopyTo(addrBytes, 0);
            }

            if (addrBytes.Length == 4)
            {
                // The bytes are rebuilt as a little-endian uint32, which matches the byte order
                // IPAddress(long) expects on little-endian hosts.
                return new IPAddress((long)BitConverter.ToUInt32(addrBytes, 0));
            }

            return new IPAddress(addrBytes);
        }

        /// <summary>
        /// Create's a UDP socket or returns null if the function fails
        /// </summary>
        private Socket CreateUdpSocket(IPAddress nicAddress, int nLocalPort, bool bBroadcast)
        {
            if (nicAddress == null)
            {
                throw new Exception("No network interface is available.  At least one network card is required.");
            }

            Socket socket;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                EndPoint local = new IPEndPoint(nicAddress, nLocalPort);
                socket.Bind(local);

                if (bBroadcast)
                {
                    socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                    // This sets the same broadcast permission through the property as well.
                    socket.EnableBroadcast = true;
                }

            }
            catch
            {
                socket = null;
            }
            return socket;
        }

        private Socket CreateTcpSocket(IPAddress ipAddress, int nRemotePort)
        {
            Socket socket;
            if (ipAddress == null)
            {
                throw new ArgumentNullException(nameof(ipAddress));
            }

            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(ipAddress, nRemotePort);
            }
            catch
            {
                socket = null;
            }
            return socket;
        }

        /// <summary>
        /// Shutdown and Close are applied to the passed socket. Clearing the parameter does not
        /// clear the _socket field.
        /// </summary>
        private void ReleaseSocket(Socket socket)
        {
            if (socket == null)
            {
                return;
            }
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
            socket = null;
        }

        /// <summary>
        /// Output goes nowhere when the diagnostics form is not open.
        /// </summary>
        private void WriteDiag(string str)
        {
            if (Mediator.GetForm("FormDiagnostics") is FormDiagnostics diagnosticForm)
            {
                diagnosticForm.WriteDiag(str + Environment.NewLine);
            }
        }

        //Parse out the discovery bytes into an object 
        private static DeviceInfo DeviceInfoFromDiscoveryData(byte[] discoveryData)
        {
            var info = new DeviceInfo();
            info.WirelessMode = AdapterWirelessMode.WiFi;

            using (var ms = new MemoryStream(discoveryData))
            {
                using (var br = new BinaryReader(ms))
                {
                    br.BaseStream.Position = 2;
                    info.OEMID = br.ReadInt32();
                    info.WiFiHardwareAddress = BitConverter.ToString(br.ReadBytes(6)).Replace("-", ":");
                    info.DeviceName = StreamHelper.ReadString(br.BaseStream, 33);
                    info.WiFiDriverVersion = StreamHelper.ReadString(br.BaseStream, 33);
                    info.WirelessFirmwareVersion = StreamHelper.ReadString(br.BaseStream, 128);
                }
            }
            return info;
        }

        //EVENT HANDLER Called when usb is plugged in, and even when windows comes up to connected USB to load defaults
        private static void PluggedInWatcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            foreach (var p in ((ManagementBaseObject)e.NewEvent["TargetInstance"]).Properties)
            {
                try
                {
                    // Only entities whose DeviceID contains this vendor id are counted. One event
                    // counts at most once, and property read errors are ignored.
                    if ((p.Name == "DeviceID") && p.Value.ToString().Contains("VID_35AC"))
                    {
                        _usbPluggedInCounter++;
                        return; // found and handled
                    }
                }
                catch { }
            }
        }


    }
}
