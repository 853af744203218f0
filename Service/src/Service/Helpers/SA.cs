/*
 * Source-address values. J1939DecoderMgr skips INVALID senders. Both MINE properties are settable
 * and start at 0xF9.
 */
namespace Service.Helpers
{
    public static class SA
    {
        public const int INVALID = 0xFF;
        public static int MINE { get; set; } = 0xF9;
    }
    public static class HD_CAN_SOURCE
    {
        public static byte MINE { get; set; } =  0xF9;
    }
}
