/*
 * Drives DeviceConnectionViewModel through vendor, device and protocol selection and
 * HandleConnectAsync, then feeds what it reports to ComponentsViewModel, StatsDataTableViewModel
 * and TraceViewModel. The bus file written before connecting decides what the driver reports, so
 * it differs from test to test. The open connection is also shared through the static
 * ConnectionMgr.Connection, which the tests expect to be null once the view model has closed it.
 * ECU lists are polled by calling UpdateECUList inside TestBench.WaitFor until the expected ECUs
 * show up.
 */
using Pelroria.RP1210.Communication;
using Service.Data;
using Service.Helpers;
using Service.Properties;
using Shared.Components;
using Shared.Connection;
using Shared.Stats;
using Shared.Trace;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// The Test Connection tab's view models, joined as AdapterToolViewModel joins them, on the adapter
/// stand-in with a bus of two ECUs.
/// </summary>
public class TestConnectionViewModelTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test starts with a fresh view model
    /// and event list.
    /// </summary>
    private readonly DeviceConnectionViewModel _connection = new DeviceConnectionViewModel();
    /// <summary>
    /// Records each OnConnected argument in order, so a connect followed by a disconnect reads
    /// true, false.
    /// </summary>
    private readonly List<bool> _connectedEvents = new List<bool>();

    /// <summary>
    /// Returns the view model's error text, which is empty on success; j1939Channels fills the
    /// INI's MultiJ1939Channels.
    /// </summary>
    private async Task<string> ConnectAsync(string protocol = ConnectionKey.J1939_Chan1, string bus = TestBench.TwoEcuBus, int j1939Channels = 0)
    {
        // The INI and bus file must be written before Vendor reads the INI below.
        TestBench.WriteVendorIni("BUS32", j1939Channels: j1939Channels);
        TestBench.ConnectAdapter("BUS32", bus);
        _connection.OnConnected += _connectedEvents.Add;
        _connection.SetSelectedVendor(new VendorModel(new Vendor("BUS32")));
        // Devices and Protocols are filled from the earlier selection, so vendor, device and
        // protocol must be chosen in this order.
        _connection.SetSelectedDevice(_connection.Devices.Single(d => d.Device.DeviceID == 1));
        _connection.SetSelectedProtocol(_connection.Protocols.Single(p => p.Key == protocol));
        return await _connection.HandleConnectAsync();
    }

    [Fact]
    public async Task ConnectingListsTheEcusAsComponents()
    {
        var components = new ComponentsViewModel();
        List<ECU> ecus = new List<ECU>();
        _connection.OnEcusFound += found => ecus = found;
        _connection.OnEcusFound += components.AddOrRemoveComponents;

        // The first call connects.
        Assert.Equal(string.Empty, await ConnectAsync());
        try
        {
            Assert.True(TestBench.WaitFor(() =>
            {
                _connection.UpdateECUList();
                return ecus.Count == 2 && ecus.All(e => e.VIN != string.Empty && e.Make != string.Empty && e.SoftwareVersion != string.Empty && e.IndustryGroup1939 != null);
            }));
        }
        finally
        {
            // A second HandleConnectAsync on an open connection closes it, which gives the false
            // in the event list.
            Assert.Equal(string.Empty, await _connection.HandleConnectAsync());
        }

        Assert.Equal(new[] { true, false }, _connectedEvents);
        Assert.Null(ConnectionMgr.Connection);
        Assert.Equal(new short?[] { 1, 2 }, ecus.OrderBy(e => e.Source).Select(e => e.IndustryGroup1939));
        var engine = components.Components.Single(c => c.Source == 0);
        // Make is the upper-cased first '*' field of the comp line, model and serial are the next
        // two, and VehicleMake comes from the VIN through the manufacturer-code XML copied by
        // TestBench. The software string keeps its trailing spaces, so it must match exactly.
        Assert.Equal(("Engine #1", "CUMMINS", "ISX15", "79000001", "SW-ENG-01 CAL-22  ", "1XKYDP9X1HJ123456", "Kenworth"),
            (engine.Name, engine.Make, engine.Model, engine.SerialNumber, engine.SoftwareVersion, engine.VIN, engine.VehicleMake));
        // No component is selected yet.
        Assert.Equal(Resources.ComponentInfoDefault, components.ComponentInfo);

        // Passing the same ECUs again keeps the existing component object instead of replacing it.
        components.AddOrRemoveComponents(ecus);
        Assert.Same(engine, components.Components.Single(c => c.Source == 0));

        components.SetSelectedComponent(engine);
        Assert.Contains("CUMMINS", components.ComponentInfo);
        Assert.Contains("Engine #1", components.ComponentInfo);

        // The list passed is the full set, not a change: leaving out source 0 removes the engine.
        components.AddOrRemoveComponents(ecus.Where(e => e.Source == 3).ToList());
        Assert.Equal("Transmission #1", components.Components.Single().Name);

        // The closed connection reports no ECUs.
        _connection.UpdateECUList();
        Assert.Empty(components.Components);
    }

    [Fact]
    public async Task J1939Channel2AndPlcListTheEcusOfTheirLinks()
    {
        var components = new ComponentsViewModel();
        _connection.OnEcusFound += components.AddOrRemoveComponents;
        // A "channels 2" bus together with MultiJ1939Channels=2 adds J1939_Chan2 to the protocol
        // list, at index 1 after J1939.
        string bus = "channels 2\n" + TestBench.TwoEcuBus;

        foreach (string protocol in new[] { ConnectionKey.J1939_Chan2, ConnectionKey.PLC })
        {
            Assert.Equal(string.Empty, await ConnectAsync(protocol, bus, j1939Channels: 2));
            Assert.Equal(new[] { "J1939", "J1939_Chan2", "J1708", "PLC" }, _connection.Protocols.Select(p => p.Key));
            Assert.Equal("SAE J1939 (channel 2)", _connection.Protocols[1].Name);
            try
            {
                // PLC reports the J1708 MIDs 128 and 136, while channel 2 reports the J1939
                // sources 0 and 3.
                uint[] sources = protocol == ConnectionKey.PLC ? new uint[] { 128, 136 } : new uint[] { 0, 3 };
                Assert.True(TestBench.WaitFor(() =>
                {
                    _connection.UpdateECUList();
                    return components.Components.Select(c => c.Source).OrderBy(s => s).SequenceEqual(sources);
                }));
            }
            finally
            {
                // Disconnecting before the next loop lets ConnectAsync open the other protocol.
                await _connection.DisconnectAsync();
            }
        }

        // The PLC connection's components are J1587 MIDs, decoded as J1708 ones.
        Assert.All(components.Components, c => Assert.Equal(MessageType.J1587_MESSAGE, c.Protocol));
    }

    [Fact]
    public async Task ADeviceTheAdapterDoesNotHaveGivesTheDriversErrorText()
    {
        // The bus has only device 100, so opening device 1 fails with driver code 134.
        string error = await ConnectAsync(bus: "device 100\n");

        // A separate driver instance is used only to get the driver's text for code 134.
        using (var rp1210 = new RP1210Impl("BUS32"))
        {
            Assert.Equal(string.Format(Resources.ConnectionFailedRp1210, 134, rp1210.GetErrorText(134)), error);
        }

        Assert.False(_connection.IsConnected);
        Assert.Empty(_connectedEvents);
        Assert.Null(ConnectionMgr.Connection);

        // A channel that the device does not have opens nothing, and says so.
        var vendor = new Vendor("BUS32");
        // ConnectionMgr must be initialized before OpenConnection is called on it directly.
        ConnectionMgr.Initialize(new DataStoreMgr(), new Service.Decoding.J1939.J1939DecoderMgr(ConnectionKey.J1939_Chan2));
        // Device 1's INI entry has MultiJ1939Channels=0, so channel 2 cannot open. A null result
        // would fail the check, because a null Reason does not equal Unknown.
        var noDevice = ConnectionMgr.OpenConnection(new ConnectInfoHelper().PopulateConnectInfo(ConnectionKey.J1939_Chan2, vendor, vendor.Devices[0]));
        Assert.Equal(ConnectionErrorDetails.RootCause.Unknown, noDevice?.Reason);
        Assert.Null(ConnectionMgr.Connection);
    }

    [Fact]
    public async Task StatsShowWhileConnectedAndClearWhenDisconnected()
    {
        var stats = new StatsDataTableViewModel();
        // J1708's ProtocolSpeed=9600 is expected below as "9.6", the speed divided by 1000.
        Assert.Equal(string.Empty, await ConnectAsync(ConnectionKey.J1708));
        try
        {
            stats.SetProtocol(_connection.SelectedProtocol);
            stats.SetIsConnected(true);
            // Gives the bus time to deliver messages, so the received count is above zero.
            Thread.Sleep(300);
            await stats.UpdateStats();
        }
        finally
        {
            await _connection.DisconnectAsync();
        }

        // The rows outlive the disconnect; they are keyed by the label in column 0.
        var rows = stats.StatsDataTable.Rows.Cast<System.Data.DataRow>().ToDictionary(r => (string)r[0], r => (string)r[1]);
        Assert.Equal("J1708", rows[Resources.StatsProtocol]);
        Assert.Equal("9.6", rows[Resources.StatsConnectionSpeed]);
        Assert.True(int.Parse(rows[Resources.StatsMessagesReceived]) > 0);
        Assert.Equal("0", rows[Resources.StatsMessagesTransmitted]);

        // Only marking the stats disconnected clears the table.
        stats.SetIsConnected(false);
        Assert.Empty(stats.StatsDataTable.Rows);
    }

    [Fact]
    public async Task ATraceRecordsTheMessagesOfTheBus()
    {
        var trace = new TraceViewModel { FileName = string.Empty, Connected = true };
        // An empty file name is refused.
        Assert.Equal(Resources.TraceFileInvalid, trace.ValidateTraceFile());
        trace.FileName = Path.GetFullPath("trace.log");
        trace.SetAppName("AdapterTool test");

        Assert.Equal(string.Empty, await ConnectAsync());
        Task recording;
        try
        {
            // The recording task is not awaited here; it runs until StopRecording.
            recording = trace.StartRecordingAsync();
            Assert.True(trace.Recording);
            Thread.Sleep(500);
            trace.StopRecording();
        }
        finally
        {
            await _connection.DisconnectAsync();
        }

        // The recording task must finish within five seconds of being stopped.
        Assert.Same(recording, await Task.WhenAny(recording, Task.Delay(5000)));
        Assert.False(trace.Recording);
        string[] lines = File.ReadAllLines(trace.FileName);
        // The first line is a "cm" comment line carrying the name given to SetAppName.
        Assert.StartsWith("cm\t", lines[0]);
        Assert.Contains("AdapterTool test", lines[0]);
        // PGN 65265 that both ECUs broadcast, priority 6.
        Assert.Contains(lines, l => l.StartsWith("Rx\t") && l.Contains("\t18FEF100\tFF FF FF FF FF FF FF FF"));
        // The same PGN from source 3, the bus's second ECU.
        Assert.Contains(lines, l => l.StartsWith("Rx\t") && l.Contains("\t18FEF103\t"));
    }
}
