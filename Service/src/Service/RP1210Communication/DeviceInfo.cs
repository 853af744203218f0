/*
 * Holds one device choice: the vendor, protocol, numeric id and name are fixed at construction,
 * while the baud rate and CAN channel can be changed afterwards.
 */
namespace Service.RP1210Communication
{
    public class DeviceInfo
    {
        public readonly string Vendor;
        public readonly string Protocol;
        public readonly short DeviceId;
        public readonly string DeviceName;
        public string BaudRate { get; set; }
        public string CanChannel { get; set; }

        /// <summary>
        /// Short form for callers with no baud rate or channel yet; both start as empty strings
        /// rather than null.
        /// </summary>
        public DeviceInfo(string vendor, string protocol, short id, string name)
            : this(vendor, protocol, id, name, string.Empty, string.Empty)
        { }

        public DeviceInfo(string vendor, string protocol, short id, string name, string baud, string channel)
        {
            Vendor = vendor;
            Protocol = protocol;
            DeviceId = id;
            DeviceName = name;
            BaudRate = baud;
            CanChannel = channel;
        }
    }
}
