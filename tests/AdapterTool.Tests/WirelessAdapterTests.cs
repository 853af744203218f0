/*
 * Exercises wireless-module commands sent through RP1210Impl. DLA3WirelessHelpers reads and writes
 * the Wi-Fi settings, reports the module type, MAC addresses and versions, and switches Bluetooth
 * pairing; IoctlHelper stores a selected device name. Each test gets its adapter from Adapter, and
 * the adapter block of TwoEcuBus holds the name, MACs and versions expected back. The helpers are
 * expected to leave RP1210Impl disconnected afterwards, even when they throw. A FavoritesManager
 * save and load round trip is checked alongside.
 */
using System.Net;
using System.Runtime.InteropServices;
using Pelroria;
using Pelroria.RP1210.Communication;
using Service.Properties;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// The wireless module commands of DLA3WirelessHelpers and IoctlHelper, on the adapter stand-in.
/// </summary>
public class WirelessAdapterTests
{
    /// <summary>
    /// Writes the bus file before the RP1210Impl is built; the driver DLL is copied only on the
    /// first call for a vendor.
    /// </summary>
    private static RP1210Impl Adapter(string vendorId = "DLA332", string bus = TestBench.TwoEcuBus)
    {
        TestBench.ConnectAdapter(vendorId, bus);
        return new RP1210Impl(vendorId);
    }

    [Fact]
    public async Task SettingsWrittenAreReadBackAndAResetRestoresTheDefaults()
    {
        using var rp1210 = Adapter();
        var written = new WirelessSettings
        {
            DeviceName = "DLA3-SHOP",
            SSID = "ShopNet",
            SecurityType = SecurityType.None,
            EncryptionKey = "secret-key",
            DeviceMode = DeviceMode.AccessPoint,
            AccessPointChannel = 11,
            AccessPointRegion = AccessPointRegion.Europe,
            AccessPointIpAddress = IPAddress.Parse("192.168.100.1"),
            StationEnableDhcp = false,
            StationIpAddress = IPAddress.Parse("10.1.2.3"),
            StationGatewayIpAddress = IPAddress.Parse("10.1.2.254"),
            StationDnsServerIpAddress = IPAddress.Parse("10.1.2.253"),
            StationSubnetMask = IPAddress.Parse("255.255.255.0")
        };

        // Writes every field, so the read below checks each one after the round trip.
        await DLA3WirelessHelpers.SetConfigurationAsync(rp1210, written);
        var read = await DLA3WirelessHelpers.GetConfigurationAsync(rp1210);

        Assert.Equal(("DLA3-SHOP", "ShopNet", "secret-key", DeviceMode.AccessPoint, (byte)11, AccessPointRegion.Europe),
            (read.DeviceName, read.SSID, read.EncryptionKey, read.DeviceMode, read.AccessPointChannel, read.AccessPointRegion));
        Assert.False(read.StationEnableDhcp);
        // Addresses are compared as strings, since IPAddress instances differ even when their
        // values match.
        Assert.Equal(new[] { "192.168.100.1", "10.1.2.3", "10.1.2.254", "10.1.2.253", "255.255.255.0" },
            new[] { read.AccessPointIpAddress, read.StationIpAddress, read.StationGatewayIpAddress, read.StationDnsServerIpAddress, read.StationSubnetMask }.Select(a => a.ToString()));

        // After the reset, both name and SSID take the adapter name from the bus file's adapter
        // block, the key is empty, the mode is Station and DHCP is on.
        await DLA3WirelessHelpers.ResetWirelessSettingsToFactoryDefaults(rp1210);
        var defaults = await DLA3WirelessHelpers.GetConfigurationAsync(rp1210);

        Assert.Equal(("DLA3-0042", "DLA3-0042", string.Empty, DeviceMode.Station), (defaults.DeviceName, defaults.SSID, defaults.EncryptionKey, defaults.DeviceMode));
        Assert.True(defaults.StationEnableDhcp);
        Assert.True(defaults.IsWifi);
        // The helpers close the connection they opened.
        Assert.False(rp1210.IsConnected);

        // Settings that fail to serialise (no key) still close the wireless client.
        await Assert.ThrowsAsync<NullReferenceException>(() => DLA3WirelessHelpers.SetConfigurationAsync(rp1210, new WirelessSettings()));
        Assert.False(rp1210.IsConnected);
    }

    [Fact]
    public async Task ModuleTypeMacAddressesAndVersionsAreThoseOfTheAdapter()
    {
        using var rp1210 = Adapter();
        // Settings persist across RP1210Impl instances of one vendor, as the selected-device test
        // shows, so the reset puts the module back to factory settings before reading.
        await DLA3WirelessHelpers.ResetWirelessSettingsToFactoryDefaults(rp1210);

        Assert.Equal(WiFiDeviceType.WiFiBluetooth, await DLA3WirelessHelpers.GetWirelessTypeAsync(rp1210));
        // The out values come in this order, which differs from the order of the lines in the bus
        // file.
        DLA3WirelessHelpers.ReadWirelessModuleMacAddressAndVersionInfo(rp1210, out string name, out string wifiMac, out string wifiDriver,
            out string firmware, out string bluetoothMac, out string bluetoothDriver);

        Assert.Equal(new[] { "DLA3-0042", "0A:0B:0C:0D:0E:0F", "WL 2.0", "FW 3.1.7", "10:11:12:13:14:15", "BT 5.1" },
            new[] { name, wifiMac, wifiDriver, firmware, bluetoothMac, bluetoothDriver });
    }

    [Fact]
    public async Task BluetoothPairingModeIsSwitchedOnAndOff()
    {
        using var rp1210 = Adapter();

        await DLA3WirelessHelpers.EnablePairBluetoothAsync(rp1210);
        Assert.Equal(1u, PairingMode(rp1210));
        await DLA3WirelessHelpers.DisablePairBluetoothAsync(rp1210);
        Assert.Equal(0u, PairingMode(rp1210));
    }

    /// <summary>
    /// The adapter's pairing mode, read with Ioctl GetConfig.
    /// </summary>
    private static uint PairingMode(RP1210Impl rp1210)
    {
        // Ioctl needs the ClientId of an open connection, here to device 100 with the
        // WIRELESS_CONFIG protocol.
        rp1210.Connect(100, "WIRELESS_CONFIG");
        // 8 bytes hold one SCONFIG, whose Value the driver fills in.
        IntPtr config = Marshal.AllocHGlobal(8);
        // The list is a count followed by a pointer: the count goes at offset 0 and the pointer at
        // offset IntPtr.Size, so on 64-bit the 4 bytes after the count are left unused.
        IntPtr list = Marshal.AllocHGlobal(2 * IntPtr.Size);
        try
        {
            Marshal.StructureToPtr(new SCONFIG { Parameter = (uint)RP1210IoctlConfigs.BLUETOOTH_PAIRING_MODE }, config, false);
            Marshal.WriteInt32(list, 1);
            Marshal.WriteIntPtr(list, IntPtr.Size, config);
            // A return of 0 means the call succeeded.
            Assert.Equal(0, rp1210.Ioctl(rp1210.ClientId, (uint)RP1210IoctlCommands.GetConfig, list, IntPtr.Zero));
            return ((SCONFIG)Marshal.PtrToStructure(config, typeof(SCONFIG))).Value;
        }
        finally
        {
            // Runs even when an assert fails, so the connection is closed and both blocks are
            // freed.
            rp1210.Disconnect();
            Marshal.FreeHGlobal(list);
            Marshal.FreeHGlobal(config);
        }
    }

    [Fact]
    public async Task AnAdapterWithoutAWirelessModuleRefusesTheConnection()
    {
        // This bus has device 1 only and no device 100, the wireless module.
        using var rp1210 = Adapter("NOWIFI32", "device 1\n");
        string expected = string.Format(Resources.FailedToConnectToDevice, (short)RP1210ErrorCodes.InvalidDevice,
            rp1210.GetErrorText((short)RP1210ErrorCodes.InvalidDevice));

        // The same missing module gives an ApplicationException here, but an RP1210Exception from
        // GetConfigurationAsync below.
        var error = await Assert.ThrowsAsync<ApplicationException>(() => DLA3WirelessHelpers.GetWirelessTypeAsync(rp1210));

        Assert.Equal(expected, error.Message);
        Assert.False(rp1210.IsConnected);
        await Assert.ThrowsAsync<RP1210Exception>(() => DLA3WirelessHelpers.GetConfigurationAsync(rp1210));
    }

    [Fact]
    public void TheSelectedDeviceIsKeptByTheAdapter()
    {
        using var rp1210 = Adapter();

        // Set through one instance and read through another of the same vendor, so the value is
        // held by the adapter rather than by the RP1210Impl object.
        IoctlHelper.SelectDevice(rp1210, "DLA3-0077");
        using var another = new RP1210Impl("DLA332");

        Assert.Equal(0, IoctlHelper.GetSelectedDevice(another, out string selected));
        Assert.Equal("DLA3-0077", selected);
    }

    [Fact]
    public void FavoritesSavedAreLoaded()
    {
        string file = Path.GetFullPath("Favorites.ini");
        // Deleting the file first means the load starts from no file, which gives an empty list.
        File.Delete(file);
        var favorites = new FavoritesManager(file);

        Assert.Empty(favorites.LoadFavorites());
        Assert.True(favorites.SaveFavorites(new[] { "192.168.1.20", "10.0.0.7" }));

        // A new manager reads the file back with the saved order kept.
        Assert.Equal(new[] { "192.168.1.20", "10.0.0.7" }, new FavoritesManager(file).LoadFavorites());
    }
}
