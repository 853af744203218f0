using System.Windows.Forms;
using Pelroria;
using Pelroria.RP1210.Communication;
using Pelroria.Windows.Forms;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// The adapter search (DeviceFinder) over USB (the WMI stand-in on a device tree the test makes),
/// Bluetooth (the Bluetooth stand-in) and the network, with its log in a diagnostics window.
/// Runs in a network namespace with only loopback up, where the network branch finds no interface.
/// </summary>
public class AdapterSearchTests
{
    /// <summary>
    /// A FormDiagnostics shown on a UI thread of its own and registered in Mediator.
    /// </summary>
    private sealed class DiagnosticsWindow : IDisposable
    {
        private readonly Thread _thread;
        private FormDiagnostics _form;

        public DiagnosticsWindow()
        {
            var shown = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                _form = new FormDiagnostics();
                _form.Shown += (sender, e) => shown.Set();
                Application.Run(_form);
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            Assert.True(shown.Wait(10000));
            Mediator.Add("FormDiagnostics", _form);
        }

        public string Log => (string)_form.Invoke(new Func<string>(() => _form.textBox1.Text));

        public void Dispose()
        {
            Mediator.Remove("FormDiagnostics");
            _form.Invoke(new Action(_form.Close));
            _thread.Join();
        }
    }

    [Fact]
    public async Task TheSearchFindsTheUsbAndBluetoothAdapters()
    {
        TestBench.SetUpHosts(usbAdapterPlugged: true);
        TestBench.ConnectAdapter("DLA332");
        using var rp1210 = new RP1210Impl("DLA332");
        await DLA3WirelessHelpers.ResetWirelessSettingsToFactoryDefaults(rp1210);
        var settings = await DLA3WirelessHelpers.GetConfigurationAsync(rp1210);
        settings.SecurityType = SecurityType.Bluetooth;
        await DLA3WirelessHelpers.SetConfigurationAsync(rp1210, settings);
        using var diagnostics = new DiagnosticsWindow();
        var finder = new DeviceFinder(288, "DLA3-", "DLA332", new FavoritesManager(Path.GetFullPath("Favorites.ini")));

        // A USB watcher that an earlier search started reports the plug-in at its next 2 s poll;
        // the plug-in comes before the search, so that it does not land between the two searches.
        Thread.Sleep(2500);
        var adapters = await finder.FindThread(rp1210);

        var usb = adapters.Single(a => a.OnlineStatus == OnlineStatus.Usb);
        Assert.Equal(("DLA3-0042", AdapterWirelessMode.Bluetooth, 288), (usb.DeviceName, usb.WirelessMode, usb.OEMID));
        Assert.Equal(new[] { "0A:0B:0C:0D:0E:0F", "WL 2.0", "FW 3.1.7", "10:11:12:13:14:15", "BT 5.1" },
            new[] { usb.WiFiHardwareAddress, usb.WiFiDriverVersion, usb.WirelessFirmwareVersion, usb.BluetoothHardwareAddress, usb.BluetoothDriverVersion });
        // The search asks for Bluetooth devices the PC does not know yet: the paired DLA3-0100 is
        // not among them, and the phone has another name.
        var bluetooth = adapters.Single(a => a.OnlineStatus == OnlineStatus.Bluetooth);
        Assert.Equal(("DLA3-0042", "10:11:12:13:14:15", false, AdapterWirelessMode.Bluetooth),
            (bluetooth.DeviceName, bluetooth.BluetoothHardwareAddress, bluetooth.BluetoothPaired, bluetooth.WirelessMode));
        Assert.Equal(2, adapters.Count);

        TestBench.SetUpHosts(usbAdapterPlugged: false);
        var afterUnplug = await finder.FindThread(rp1210);

        Assert.DoesNotContain(afterUnplug, a => a.OnlineStatus == OnlineStatus.Usb);
        Assert.Single(afterUnplug);
        string log = diagnostics.Log;
        Assert.Contains("Search Started", log);
        Assert.Contains("Search Finished", log);
    }
}
