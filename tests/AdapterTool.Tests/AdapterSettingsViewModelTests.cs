using Pelroria;
using Pelroria.RP1210.Communication;
using Service.Logging;
using Shared;
using Shared.Logging;
using Shared.Wireless;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// The Adapter Settings tab's view models: the driver's debug log settings, the wireless adapter
/// search and selection, and the Bluetooth pairing helpers, on the stand-ins.
/// </summary>
public class AdapterSettingsViewModelTests
{
    /// <summary>
    /// Writes the vendor INI where FileHelper.GetDebugINIFilePath finds it (under Mono the Windows
    /// folder is empty, so the working folder) with its log file in an existing folder.
    /// </summary>
    private static string WriteLogIni(out string logFolder)
    {
        // The folder is created so that the DebugFile written below points into a folder that
        // exists, which the save tests rely on.
        logFolder = Path.GetFullPath("logs");
        Directory.CreateDirectory(logFolder);
        string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "LOG32.ini");
        // The INI uses CRLF line breaks, and DebugLevel=2 is the value that the load test expects
        // to read back as DebugLevel.SendCommands.
        File.WriteAllText(ini, $"[VendorInformation]\r\nName=Log Adapters\r\nDebugFile={Path.Combine(logFolder, "rp1210.log")}\r\nDebugLevel=2\r\n");
        return ini;
    }

    [Fact]
    public void LogSettingsLoadFromTheVendorIniAndSavedValuesAreReadBack()
    {
        WriteLogIni(out string logFolder);
        var settings = new LogSettingsViewModel();

        // The vendor name matches the INI file name written above, without its extension.
        settings.LoadLogSettings("LOG32");
        Assert.Equal((Path.Combine(logFolder, "rp1210.log"), DebugLevel.SendCommands), (settings.DebugFile, settings.DebugLevel));
        Assert.Equal(5, settings.DebugLevels.Count());

        settings.DebugFile = Path.Combine(logFolder, "other.log");
        settings.DebugLevel = DebugLevel.ReceivedMessages;
        settings.SaveLogSettings();

        // A fresh view model reads the file again, so this checks what SaveLogSettings wrote and
        // not the fields of the first object.
        var reloaded = new LogSettingsViewModel();
        reloaded.LoadLogSettings("LOG32");
        Assert.Equal((Path.Combine(logFolder, "other.log"), DebugLevel.ReceivedMessages), (reloaded.DebugFile, reloaded.DebugLevel));
    }

    [Fact]
    public void ALogFileInAMissingFolderIsRefusedAndAnEmptyNameIsNotValid()
    {
        string ini = WriteLogIni(out _);
        string before = File.ReadAllText(ini);
        var settings = new LogSettingsViewModel();
        settings.LoadLogSettings("LOG32");

        settings.DebugFile = Path.GetFullPath(Path.Combine("no-such-folder", "rp1210.log"));
        var error = Assert.Throws<RP1210CommunicationSystemException>(() => settings.SaveLogSettings());

        Assert.Equal(RP1210CommunicationSystemException.SystemErrors.RP1210DirectoryNotFound, error.ErrorCode);
        // The INI text is unchanged, so the save fails before anything is written.
        Assert.Equal(before, File.ReadAllText(ini));
        // Only IsValid is checked for the empty name; nothing is saved.
        settings.DebugFile = string.Empty;
        Assert.False(settings.IsValid);
    }

    [Fact]
    public async Task TheSearchListsEachAdapterOnceAndSelectingItReachesTheAdapter()
    {
        TestBench.SetUpHosts(usbAdapterPlugged: true);
        TestBench.ConnectAdapter("DLA332");
        using var wireless = new WirelessSettingsViewModel();

        wireless.SetVendor("DLA332");
        // Resetting to factory defaults before the search gives the adapter known wireless
        // settings, whatever an earlier test set.
        await DLA3WirelessHelpers.ResetWirelessSettingsToFactoryDefaults(wireless.RP1210);
        await wireless.FindAdaptersAsync();

        // Found over USB and over Bluetooth under one name, it is listed once, as the USB adapter.
        var adapter = Assert.Single(wireless.Adapters);
        Assert.Equal(("DLA3-0042", AdapterDiscoveryMethod.USB), (adapter.Name, adapter.DiscoveryMethod));

        wireless.SelectAdapter(adapter);
        Assert.True(adapter.Selected);
        // A second search must keep the Selected flag on the adapter that was chosen.
        await wireless.FindAdaptersAsync();
        Assert.True(Assert.Single(wireless.Adapters).Selected);
        using (var rp1210 = new RP1210Impl("DLA332"))
        {
            // A new RP1210Impl reads the selection back from the adapter, which shows that
            // SelectAdapter reached the adapter and did not only change the view model.
            IoctlHelper.GetSelectedDevice(rp1210, out string selected);
            Assert.Equal("DLA3-0042", selected);
        }

        // Switching to another vendor clears the adapter list and drops the RP1210 connection.
        wireless.SetVendor("NORCAN32");
        Assert.Empty(wireless.Adapters);
        Assert.Null(wireless.RP1210);
    }

    [Fact]
    public async Task BluetoothDevicesArePairedAndForgotten()
    {
        TestBench.SetUpHosts(usbAdapterPlugged: false);
        var radios = BluetoothRadio.FindAllRadios();
        try
        {
            var device = await BluetoothMethods.FindDeviceByNameAsync("DLA3-0042", radios, 1);
            Assert.Equal("10:11:12:13:14:15", device.AddressString);
            Assert.False(device.Remembered);

            // After pairing, the cached device for the same MAC is remembered; after removal it is
            // not.
            Assert.True(await BluetoothMethods.PairAsync(device));
            Assert.True((await BluetoothMethods.FindCachedDeviceByMacAddressAsync("10:11:12:13:14:15", radios)).Remembered);

            await BluetoothMethods.RemoveDeviceByMacAddressAsync("10:11:12:13:14:15");
            Assert.False((await BluetoothMethods.FindCachedDeviceByMacAddressAsync("10:11:12:13:14:15", radios)).Remembered);
            // Removing a MAC that was never paired must finish without throwing.
            await BluetoothMethods.RemoveDeviceByMacAddressAsync("99:99:99:99:99:99");
        }
        finally
        {
            // The radios are disposed in finally, so a failed assertion still releases them.
            radios.ForEach(radio => radio.Dispose());
        }
    }
}
