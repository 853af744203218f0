/*
 * Keeps the list of wireless adapters for one vendor, built from the devices a DeviceFinder
 * reports. SetVendor must run first: it picks the name prefix, creates the finder only for the
 * vendor IDs "DLA332" and "CIL8R32", and empties Adapters. FindDevicesAsync runs the finder's
 * search on a worker thread, stores the devices, then rebuilds Adapters. The rebuild keeps devices
 * whose names match the vendor, collapses entries that share a name, and marks the system's
 * selected adapter when the stored selection matches none of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Pelroria;
using Pelroria.RP1210.Communication;
using Service.Helpers;
using Shared.Wireless;

namespace Shared.Wireless
{
    /// <summary>
    /// Methods, properties and collections that are logically owned by WirelessSettingsViewModel
    /// that serve the functions that require configuration settings for supported wireless
    /// adapters. DLA3 and Inline 8.
    /// Note this is an `internal` class and thus is only available to assemblies that are "friends".
    /// </summary>
    internal class WirelessSettingsModel
    {
        private const string DLA3_BLUETOOTH_DEVICE_NAME_PREFIX = "DLA3-";
        private const string INLINE_BLUETOOTH_DEVICE_NAME_PREFIX = "INLINE_8-";
        private const int OEM_ID = 288;

        private List<DeviceInfo> _devices = new();
        public List<AdapterModel> Adapters = [];
        private DeviceFinder? _deviceFinder;
        private string? _vendorID;
        private string? _bluetoothPrefix;

        public string? SelectedAdapterName { get; set; }

        /// <summary>
        /// Set the wireless vendor. Choices, DLA332 or CIL8R32 and the "discovery prefix"
        /// for each is respectively DLA3- or INLINE_8-.
        /// </summary>
        /// <param name="vendorID"></param>
        public void SetVendor(string vendorID)
        {
            _vendorID = vendorID;

            var favoritesFilePath = FileHelper.GetFavoritesFilePath();

            IFavoritesManager favoritesManager = new FavoritesManager(favoritesFilePath);
            // Any vendor ID other than "DLA332", unknown ones included, gets the INLINE_8- prefix,
            // but an unknown ID creates no finder and leaves _deviceFinder as it was.
            _bluetoothPrefix = _vendorID == "DLA332" ? DLA3_BLUETOOTH_DEVICE_NAME_PREFIX : INLINE_BLUETOOTH_DEVICE_NAME_PREFIX;
            if (_vendorID == "DLA332" || _vendorID == "CIL8R32")
            {
                _deviceFinder = new DeviceFinder(OEM_ID, _bluetoothPrefix, _vendorID, favoritesManager);
            }
            // Emptied so that adapters of a previous vendor are not shown until the next search
            // rebuilds the list.
            Adapters.Clear();
        }
#pragma warning disable CS8602 // Dereference of a possibly null reference.
        public async Task FindDevicesAsync(RP1210Impl rp1210)
        {
            // With no finder, no search runs and Adapters keeps its current contents.
            if (_deviceFinder != null)
            {
                _devices = await Task.Run(() =>
                {
                    return _deviceFinder.FindThread(rp1210);
                });
                // _devices has just been replaced as a whole, so Adapters is rebuilt from scratch
                // rather than merged.
                UpdateAdapters();
            }
        }
#pragma warning restore CS8602 // Dereference of a possibly null reference.
        private void UpdateAdapters()
        {
            Adapters.Clear();
            AddAdapters();
            RemoveDuplicateAdapters();
            // The lookup runs only when the stored name matches no adapter and is not empty; a
            // null name also triggers it, because null differs from string.Empty and Equals(null)
            // matches nothing.
            if (Adapters.FirstOrDefault(adp => adp.Name.Equals(SelectedAdapterName)) == null && SelectedAdapterName != string.Empty)
            {
                FindSelectedAdapter();
            }
        }
        private void AddAdapters()
        {
            List<DeviceInfo> devices = new List<DeviceInfo>(_devices);
            foreach (DeviceInfo device in devices)
            {
                AdapterModel adapter = new AdapterModel(device, _vendorID);
                // For example, a device named "DLA3-1234" is kept under "DLA332" but dropped under
                // "CIL8R32"; names matching neither vendor are dropped.
                if (_vendorID == "DLA332" && adapter.Name.Contains("DLA3"))
                {
                    Adapters.Add(adapter);
                }
                else if (_vendorID == "CIL8R32" && adapter.Name.Contains("INLINE_8"))
                {
                    Adapters.Add(adapter);
                }
            }
        }
        private void RemoveDuplicateAdapters()
        {
            // Walking from the end keeps i in range, since each pass removes at most one entry and
            // i then drops by one.
            for (int i = Adapters.Count - 1; i >= 0; i--)
            {
                var adapter = Adapters[i];
                if (Adapters.Where(adp => adp.Name.Equals(adapter.Name)).Count() > 1)
                {
                    // For a repeated name, the first non-USB entry goes; e.g. a USB and a
                    // Bluetooth "DLA3-1234" leave only the USB one, which is flagged
                    // BluetoothPaired if its mode is Classic. Duplicates that are all USB stay.
                    var adapterToRemove = Adapters.FirstOrDefault(adp =>
                        adp.Name.Equals(adapter.Name) && !adp.DiscoveryMethod.Equals(AdapterDiscoveryMethod.USB));
                    if (adapterToRemove != null)
                    {
                        Adapters.Remove(adapterToRemove);
                        var usbAdapterToUpdate = Adapters.FirstOrDefault(adp =>
                            adp.Name.Equals(adapter.Name) &&
                            adp.DiscoveryMethod.Equals(AdapterDiscoveryMethod.USB) &&
                            (adp.WirelessMode == AdapterWirelessMode.Classic));
                        if (usbAdapterToUpdate != null)
                        {
                            usbAdapterToUpdate.BluetoothPaired = true;
                        }
                    }
                }
            }
        }
        private void FindSelectedAdapter()
        {
            // The system's reported name replaces the stored selection, and every adapter with
            // that name is flagged Selected.
            SelectedAdapterName = GetSelectedAdapterName(_vendorID);
            foreach (AdapterModel adapter in Adapters)
            {
                if (adapter.Name.Equals(SelectedAdapterName))
                {
                    adapter.Selected = true;
                }
            }
        }
        

        /// <summary>
        /// Query the system about the selected/preferred Wireless device. Note the
        /// disposition/kill of <code>Pelroria.RP1210.Communication.RP1210Impl</code> since it’s necessary 
        /// when done using it.
        /// </summary>
        /// <returns></returns>
        private string GetSelectedAdapterName(string? vendorId)
        {
            using RP1210Impl rp1210 = new RP1210Impl(vendorId);
            IoctlHelper.GetSelectedDevice(rp1210, out string deviceName);
            rp1210.Dispose();
            return deviceName;
        }
    }
}
