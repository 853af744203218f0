/*
 * Connection key strings. SupportedKeys lists all five, with the three J1939 channels first.
 * PopulateConnectInfo compares against J1708 and PLC case-sensitively.
 */
namespace Service.Helpers
{
    public static class ConnectionKey
    {
        public const string J1708 = "J1708";
        public const string J1939_Chan1 = "J1939";
        public const string J1939_Chan2 = "J1939_Chan2";
        public const string J1939_Chan3 = "J1939_Chan3";
        public const string PLC = "PLC";

        public static readonly string[] SupportedKeys =
            {
                J1939_Chan1,
                J1939_Chan2,
                J1939_Chan3,
                J1708,
                PLC
            };
    }
}
