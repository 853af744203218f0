using Pelroria.RP1210.Communication;
using Service.RP1210Communication;

namespace Service.Helpers
{
    /// <summary>
    /// The devices one connection may open for a vendor: a J1708 device, up to three J1939
    /// channels and the PLC device. A slot left null is not available.
    /// </summary>
    public class ConnectInfo
    {
        private const string AUTO_BAUD = "Baud=Auto";
        private const int MAX_J1939_CHANNELS = 3;

        private readonly string _vendorId;

        public ConnectInfo(string vendorId)
        {
            _vendorId = vendorId;
        }

        public DeviceInfo? J1708 { get; set; }
        public DeviceInfo? J1939_Chan1 { get; set; }
        public DeviceInfo? J1939_Chan2 { get; set; }
        public DeviceInfo? J1939_Chan3 { get; set; }
        public DeviceInfo? PLC { get; set; }

        public bool HasJ1708 => J1708 != null;
        public bool HasJ1939_Chan1 => J1939_Chan1 != null;
        public bool HasJ1939_Chan2 => J1939_Chan2 != null;
        public bool HasJ1939_Chan3 => J1939_Chan3 != null;
        public bool HasPlc => PLC != null;

        /// <summary>
        /// The PLC link of the vendor's traditional USB device.
        /// </summary>
        public void AutoSetupPelroriaPlcDevice()
        {
            PLC = new DeviceInfo(_vendorId, ConnectionKey.PLC, ConnectInfoHelper.DLA_TRADITIONAL_USB_DEVICE_ID,
                ConnectInfoHelper.DLA_PLUS_PLC_ADAPTER_NAME);
        }

        /// <summary>
        /// One J1939 device per J1939 channel of the device, each at automatic baud rate. A device
        /// with several channels names the channel ("Channel=N") in its connect string.
        /// </summary>
        public void AutoSetupRp1210c1939Devices(Device device)
        {
            int channels = Math.Min(Math.Max(device.J1939Channels, 1), MAX_J1939_CHANNELS);
            var slots = new DeviceInfo[channels];
            for (int i = 0; i < channels; i++)
            {
                string channel = device.J1939Channels > 1 ? $"Channel={i + 1}" : string.Empty;
                slots[i] = new DeviceInfo(_vendorId, Rp1210Protocols.J1939, (short)device.DeviceID, device.Name, AUTO_BAUD, channel);
            }

            J1939_Chan1 = slots[0];
            J1939_Chan2 = channels > 1 ? slots[1] : null;
            J1939_Chan3 = channels > 2 ? slots[2] : null;
        }
    }
}
