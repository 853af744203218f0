using Pelroria.RP1210.Communication;
using Service.Data;
using Service.Decoding.J1708;
using Service.Decoding.J1939;
using Service.Helpers;
using Xunit;

namespace AdapterTool.Tests;

/// <summary>
/// A J1708 connection as the program opens it (ConnectInfoHelper, ConnectionMgr, RP1210Connection
/// and RP1210Impl on the adapter stand-in), and the decoder rules the connections rest on.
/// </summary>
public class ConnectionTests
{
    [Fact]
    public void J1708BroadcastsAreDecoded()
    {
        TestBench.WriteVendorIni("BUS32");
        TestBench.ConnectAdapter("BUS32");
        var vendor = new Vendor("BUS32");
        var store = new DataStoreMgr();
        // Initialize must come before OpenConnection so that decoded messages reach this store.
        ConnectionMgr.Initialize(store, new J1708DecoderMgr(ConnectionKey.J1708));

        // OpenConnection returns null when the connection opens.
        Assert.Null(ConnectionMgr.OpenConnection(new ConnectInfoHelper().PopulateConnectInfo(ConnectionKey.J1708, vendor, vendor.Devices[0])));
        try
        {
            // WaitFor polls until both ECUs have a VIN, make and software version. Closing in
            // finally releases the process-wide connection even if the wait times out.
            Assert.True(TestBench.WaitFor(() => store.ECUStore.Count == 2 && store.ECUStore.Values.All(e => e.VIN != string.Empty && e.Make != string.Empty && e.SoftwareVersion != string.Empty)));
        }
        finally
        {
            ConnectionMgr.CloseConnection();
        }

        var engine = store.ECUStore[128];
        Assert.Equal("CUMISM", engine.Make);
        Assert.Equal("ISM05E", engine.Model);
        Assert.Equal("010101", engine.SerialNumber);
        // The two trailing spaces are part of the expected software version.
        Assert.Equal("06/17/97-PT/FG/98778BB-0E  ", engine.SoftwareVersion);
        Assert.Equal("1FUYDMEB3KH860075", engine.VIN);
        Assert.Equal("Freightliner", engine.VehicleMake);
        Assert.Equal("BENDIX", store.ECUStore[136].Make);
        Assert.Equal("Brakes, Power Unit", StringLookup.SourceDescription(MessageType.J1587_MESSAGE, 136));
    }

    [Fact]
    public void J1939AutoBaudIsAskedAgainUntilTheAdapterHasDetectedIt()
    {
        TestBench.WriteVendorIni("BUS32");
        // The autobaud line comes before the bus script, and the connection must still end up with
        // the detected speed "250".
        TestBench.ConnectAdapter("BUS32", "autobaud 1500\n" + TestBench.TwoEcuBus);
        var vendor = new Vendor("BUS32");
        ConnectionMgr.Initialize(new DataStoreMgr(), new J1939DecoderMgr(ConnectionKey.J1939_Chan1));

        Assert.Null(ConnectionMgr.OpenConnection(new ConnectInfoHelper().PopulateConnectInfo(ConnectionKey.J1939_Chan1, vendor, vendor.Devices[0])));
        try
        {
            Assert.Equal("250", ((RP1210Connection)ConnectionMgr.Connection).ConnectionSpeed);
        }
        finally
        {
            ConnectionMgr.CloseConnection();
        }
    }

    #region Decoder rules

    /// <summary>
    /// The frame has four fixed bytes and then an extra byte 1 when echo is set. Then come the PGN
    /// low byte first, a byte 6, the source, the destination and the data. For example, PGN 0xEE00
    /// gives the bytes 0x00, 0xEE, 0x00.
    /// </summary>
    private static byte[] J1939Frame(uint pgn, byte source, byte destination, byte[] data, bool echo = false)
    {
        var frame = new List<byte> { 0, 0, 1, 0x2C };
        if (echo)
        {
            frame.Add(1);
        }

        frame.AddRange(new[] { (byte)pgn, (byte)(pgn >> 8), (byte)(pgn >> 16), (byte)6, source, destination });
        frame.AddRange(data);
        return frame.ToArray();
    }

    [Fact]
    public void J1939FramesOfThisToolAreNotFromTheVehicle()
    {
        var decoder = new J1939DecoderMgr(ConnectionKey.J1939_Chan1);
        var store = new DataStoreMgr();
        ConnectionMgr.Initialize(store, decoder);
        byte[] claim = { 0, 0, 0, 0, 0, 0, 0, 0x10 };

        // All three address claims are echoed, but only source 0x00 counts as the vehicle; 0xF9
        // and 0xFA are taken as this tool's own frames.
        foreach (byte source in new byte[] { 0xF9, 0xFA, 0x00 })
        {
            byte[] frame = J1939Frame(0xEE00, source, 0xFF, claim, echo: true);
            var message = (J1939Message)decoder.CreateMsg(frame, frame.Length, true);
            Assert.Equal(source, message.SourceAddress);
            Assert.Equal(source == 0x00, decoder.IsMsgFromVehicle(message));
            decoder.Decode(message, frame, frame.Length, true);
        }

        // Only ECU 0 is stored, so the tool's own claims were decoded without adding ECUs.
        Assert.Equal(new uint[] { 0 }, store.ECUStore.Keys);
        Assert.Equal((short)1, store.ECUStore[0].IndustryGroup1939);
    }

    [Fact]
    public void ComponentIdWithMissingFieldsKeepsTheFieldsItHas()
    {
        var decoder = new J1939DecoderMgr(ConnectionKey.J1939_Chan1);
        var store = new DataStoreMgr();
        ConnectionMgr.Initialize(store, decoder);
        // The fields are separated by '*'; the serial number is missing, and the make is stored in
        // upper case.
        byte[] frame = J1939Frame(0xFEEB, 0x00, 0xFF, System.Text.Encoding.ASCII.GetBytes("acme*X1"));

        decoder.Decode(decoder.CreateMsg(frame, frame.Length, false), frame, frame.Length, false);

        Assert.Equal("ACME", store.ECUStore[0].Make);
        Assert.Equal("X1", store.ECUStore[0].Model);
        Assert.Equal(string.Empty, store.ECUStore[0].SerialNumber);
    }

    /// <summary>
    /// Counts the updates that the decoders store.
    /// </summary>
    private class CountingStore : IDataStoreMgr
    {
        /// <summary>
        /// The real store is wrapped, so Updates counts every AddOrUpdateECU call while the data
        /// stays readable.
        /// </summary>
        public readonly DataStoreMgr Store = new DataStoreMgr();
        public int Updates;

        public void AddOrUpdateECU(ECU ecu)
        {
            Updates++;
            Store.AddOrUpdateECU(ecu);
        }
    }

    [Fact]
    public void Pid237VinEndsAtItsLengthOrItsStar()
    {
        var decoder = new J1708DecoderMgr(ConnectionKey.J1708);
        var store = new DataStoreMgr();
        ConnectionMgr.Initialize(store, decoder);
        // The first buffer declares 36 bytes holding two VINs, each ending in '*', and only the
        // first VIN is kept. The second buffer declares exactly 17 bytes with no star, followed by
        // PID 234 with length 3 and the text "SW1".
        byte[] twoVins = new byte[] { 0, 0, 0, 1, 128, 237, 36 }.Concat(System.Text.Encoding.ASCII.GetBytes("1FUYDMEB3KH860075*1HSZAABP1FH646805*")).ToArray();
        byte[] vinThenSoftware = new byte[] { 0, 0, 0, 2, 136, 237, 17 }.Concat(System.Text.Encoding.ASCII.GetBytes("1XKYDP9X1HJ123456"))
            .Concat(new byte[] { 234, 3 }).Concat(System.Text.Encoding.ASCII.GetBytes("SW1")).ToArray();

        foreach (byte[] buffer in new[] { twoVins, vinThenSoftware })
        {
            decoder.Decode(decoder.CreateMsg(buffer, buffer.Length, false), buffer, buffer.Length, false);
        }

        Assert.Equal("1FUYDMEB3KH860075", store.ECUStore[128].VIN);
        Assert.Equal("1XKYDP9X1HJ123456", store.ECUStore[136].VIN);
        // The expected software version has a trailing space after "SW1".
        Assert.Equal("SW1 ", store.ECUStore[136].SoftwareVersion);
    }

    [Fact]
    public void Pid192SectionsAreAssembledBeforeDecoding()
    {
        var decoder = new J1708DecoderMgr(ConnectionKey.J1708);
        var counting = new CountingStore();
        var store = counting.Store;
        ConnectionMgr.Initialize(counting, decoder);
        // PID 243 of MID 128 in two sections of 12 bytes: the MID, then the text.
        byte[] data = new byte[] { 128 }.Concat(System.Text.Encoding.ASCII.GetBytes("PACCAR*MX13*SN00000001*")).ToArray();
        // The data is 24 bytes: the MID plus 23 characters, split into two sections of 12. The
        // first section also carries the total length, and the section byte after 243 is 0x10 in
        // the first section and 0x11 in the second.
        byte[] first = new byte[] { 0, 0, 0, 1, 128, 192, 3 + 12, 243, 0x10, (byte)data.Length }.Concat(data.Take(12)).ToArray();
        byte[] second = new byte[] { 0, 0, 0, 2, 128, 192, 2 + 12, 243, 0x11 }.Concat(data.Skip(12)).ToArray();
        // A second section sent with no first section before it, which the decoder must ignore.
        byte[] outOfOrder = new byte[] { 0, 0, 0, 3, 128, 192, 2 + 12, 243, 0x11 }.Concat(data.Skip(12)).ToArray();

        // The sender restarts the message with its first section again.
        foreach (byte[] buffer in new[] { outOfOrder, first, first })
        {
            decoder.Decode(decoder.CreateMsg(buffer, buffer.Length, false), buffer, buffer.Length, false);
            Assert.Empty(store.ECUStore);
        }

        decoder.Decode(decoder.CreateMsg(second, second.Length, false), second, second.Length, false);

        // One update shows that the out-of-order and repeated sections caused no extra decodes.
        Assert.Equal(1, counting.Updates);
        Assert.Equal("PACCAR", store.ECUStore[128].Make);
        Assert.Equal("MX13", store.ECUStore[128].Model);
        Assert.Equal("SN00000001", store.ECUStore[128].SerialNumber);
    }

    #endregion
}
