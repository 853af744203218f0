/*
 * Groups fixed values shared across the service: adapter brand names and vendor ID strings,
 * SPN/PID numbers for axle and wheel speeds kept as strings, CAN identifiers, MID numbers for
 * brake modules, and protocol name strings. Every member is a compile-time constant, so changing
 * one requires recompiling the assemblies that use it.
 */
namespace Service.Helpers
{
    public static class AppConstants
    {
        public const string DLA_3_BRAND_NAME = "DLA+ 3.0";
        /// <summary>
        /// Vendor IDs are distinct from display brand names; only DLA+ 3.0 and INLINE 8 have a
        /// brand name here.
        /// </summary>
        public const string DLA_3_VENDOR_ID = "DLA332";

        public const string DLA_2_WIR_VENDOR_ID = "DLAWIR32";
        public const string DLA_2_USB_VENDOR_ID = "DLAUSB32";
        public const string DLA_USB_VENDOR_ID = "NORCAN32";

        public const string DLA_PLUS_PLC_VENDOR_ID = "NORPLC32";
        public const string DLA_TDA_VENDOR_ID = "NORTDA32";

        public const string INLINE_8_BRAND_NAME = "INLINE 8";
        public const string INLINE_8_VENDOR_ID = "CIL8R32";

        public const string INLINE_7_VENDOR_ID = "CIL7R32";

        public const string NEXIQ_USB_LINK_2_VENDOR_ID = "NULN2R32";
        public const string NEXIQ_USB_LINK_3_VENDOR_ID = "NULN3R32";
    }

    /// <summary>
    /// Values are strings, not integers, so compare them with string equality or parse them before
    /// numeric use.
    /// </summary>
    public static class SPN_PID
    {
        public const string AvgFrontAxleSpeed = "904";

        public const string RelativeSpeed_FrontAxle_LftWheel = "905";

        public const string RelativeSpeed_FrontAxle_RgtWheel = "906";

        public const string RelativeSpeed_RearAxle1_LftWheel = "907";

        public const string RelativeSpeed_RearAxle1_RgtWheel = "908";

        public const string RelativeSpeed_RearAxle2_LftWheel = "909";

        public const string RelativeSpeed_RearAxle2_RgtWheel = "910";
    }

    public static class CANID
    {
        /// <summary>
        /// GLOBAL 2015, ENGINE 2016 and TRANSMISSION 2017 are consecutive; INVALID, at 2048, is one
        /// past the largest 11-bit identifier, 0x7FF or 2047.
        /// </summary>
        public const uint ENGINE = 2016;
        public const uint TRANSMISSION = 2017;
        public const uint GLOBAL = 2015;
        public const uint INVALID = 2048;
    }

    public static class MID
    {
        /// <summary>
        /// MIDs 10 and 11 both name trailer brakes, so a trailer-brake check needs to cover both.
        /// </summary>
        public const int TRAILER_BRAKES_10 = 10;

        public const int TRAILER_BRAKES_11 = 11;

        public const int BRAKES = 136;
    }

    public static class Rp1210Protocols
    {
        /// <summary>
        /// Plain protocol name strings; IRP1210.Connect also takes its protocol as a string.
        /// </summary>
        public const string J1708 = "J1708";
        public const string J1939 = "J1939";
        public const string CAN = "CAN";
        public const string J1850_104k = "J1850_104k";
        public const string PLC = "PLC";
        public const string ISO15765 = "ISO15765";
    }
}
