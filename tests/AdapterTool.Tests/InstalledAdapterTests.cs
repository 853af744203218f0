/*
 * Checks how installed RP1210 vendors are read: ConnectInfoHelper.VendorOptions filters and orders
 * the vendors listed in RP121032.ini, Vendor parses one vendor INI into devices and protocols, and
 * IniFileHelper writes and reads single settings. Each test first writes its INI files through
 * TestBench, so the files must exist before the object that reads them is built.
 */
using Pelroria.RP1210.Communication;
using Service.Helpers;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// The installed-adapter list and the vendor INI files it is read from.
/// </summary>
public class InstalledAdapterTests
{
    [Fact]
    public void VendorOptionsListPelroriaAdaptersFirstAndLeaveOutOldDrivers()
    {
        // Of the six vendors installed below, the expected list keeps three. OLDB32 (RP1210=B,
        // auto-baud on), NOAUTO32 (RP1210=C, auto-baud off) and NOINI32 drop out, but NORTDA32,
        // with both B and auto-baud off, stays.
        TestBench.WriteVendorIni("OTHER32");
        TestBench.WriteVendorIni("DLA332");
        TestBench.WriteVendorIni("OLDB32", level: "B");
        TestBench.WriteVendorIni("NOAUTO32", canAutoBaud: false);
        TestBench.WriteVendorIni("NORTDA32", level: "B", canAutoBaud: false);
        // NOINI32 is listed in RP121032.ini but has no vendor INI, so the list must cope with a
        // listed vendor whose file is absent.
        TestBench.Install("OTHER32", "DLA332", "OLDB32", "NOAUTO32", "NORTDA32", "NOINI32");

        var vendors = new ConnectInfoHelper().VendorOptions;

        Assert.Equal(new[] { "DLA332", "NORTDA32", "OTHER32" }, vendors.Select(v => v.VendorID));
    }

    [Fact]
    public void VendorReadsItsDevicesAndProtocols()
    {
        TestBench.WriteVendorIni("OTHER32");

        var vendor = new Vendor("OTHER32");

        Assert.Equal("OTHER32 Adapters", vendor.Name);
        Assert.Equal(1000, vendor.TimestampWeight);
        // Sorted by ID; a blank name falls back to the description.
        Assert.Equal(new[] { 1, 100 }, vendor.Devices.Select(d => d.DeviceID));
        // Devices[1] is device 100, whose DeviceName line is empty in the written INI.
        Assert.Equal("Wireless module", vendor.Devices[1].Name);
        var j1939 = vendor.Protocols.Single(p => p.Equals("J1939"));
        // The speeds keep the order of the ProtocolSpeed line.
        Assert.Equal(new[] { "250", "500", "Auto" }, j1939.Speeds);
        Assert.True(j1939.SupportsJ1939AutoBaud);
        var j1708 = vendor.Protocols.Single(p => p.Equals("J1708"));
        Assert.False(j1708.SupportsJ1939AutoBaud);
        // Device 7 is not one of the vendor's devices.
        Assert.Equal(new[] { 1 }, j1708.Devices.Select(d => d.DeviceID));
        // A vendor with no INI fails in the constructor rather than giving an empty vendor.
        Assert.Throws<FileNotFoundException>(() => new Vendor("NOINI32"));
        // Equal protocols of two reads are one protocol.
        Assert.Single(new HashSet<ProtocolInfo> { j1939, new Vendor("OTHER32").Protocols[0] });

        // Lists written with a space after each comma.
        string path = TestBench.WriteVendorIni("SPACED32");
        // Only the VendorInformation lists get spaces; "Devices=1,7" of protocol 2 does not match
        // the search text and stays as it was.
        File.WriteAllText(path, File.ReadAllText(path).Replace("Devices=100,1", "Devices=100, 1")
            .Replace("Protocols=1,2,3", "Protocols=1, 2, 3"));
        var spaced = new Vendor("SPACED32");
        Assert.Equal("USB Link", spaced.Devices[0].Name);
        Assert.Equal(new[] { "J1939", "J1708", "PLC" }, spaced.Protocols.Select(p => p.ProtocolString));
    }

    [Fact]
    public void SaveSettingIsReadBackAndAMissingFileIsNotCreated()
    {
        string path = TestBench.WriteVendorIni("SAVE32");

        // Overwrites a key that already exists, then adds a section the file did not have.
        IniFileHelper.SaveSetting(path, "VendorInformation", "DebugLevel", "3");
        IniFileHelper.SaveSetting(path, "NewSection", "Key", "Value");
        // A relative path resolves against the working folder, where no such file exists.
        IniFileHelper.SaveSetting("Missing.ini", "VendorInformation", "DebugLevel", "3");

        Assert.Equal(3, IniFileHelper.GetSettingInt(path, "VendorInformation", "DebugLevel"));
        Assert.Equal("Value", IniFileHelper.GetSetting(path, "NewSection", "Key"));
        // Keys the saves did not touch must still read back unchanged.
        Assert.Equal("SAVE32 Adapters", IniFileHelper.GetSetting(path, "VendorInformation", "Name"));
        Assert.True(IniFileHelper.GetSettingBool(path, "VendorInformation", "CANAutoBaud"));
        Assert.False(File.Exists("Missing.ini"));
    }
}
