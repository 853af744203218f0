namespace Pelroria.RP1210.Communication;

/// <summary>
/// Values are explicit and unordered; W0 is 25 while W1 to W5 run from 14 to 18.
/// </summary>
public enum RP1210IoctlConfigs
{
    DATA_RATE = 1,          // uint32
    P1_MIN = 6,
    P3_MIN = 10,            // uint32 - transmit framing of J1708 messages, 0 to disable
    P4_MIN = 12,            // uint32 "Inter-byte Time 4 -- Time between two data bytes in a message response in Keyword 2000 diag."
    W0 = 25,                // uint32
    W1 = 14,
    W2 = 15,
    W3 = 16,
    W4 = 17,
    W5 = 18,                // uint32
    TIDLE = 19,             // uint32
    TINIL = 20,             // uint32
    TWUP = 21,              // uint32
    PARITY = 22,             // uint32
    /// <summary>
    /// 0x21 is hexadecimal, decimal 33, unlike the decimal values above it.
    /// </summary>
    FIVE_BAUD_MOD = 0x21,   // uint32 SAE_J1939_21_FiveBaudBootMod  Five Baud Boot Mod: 00 for ISO  01 for SAE

    /// <summary>
    /// Pin configurations can be preset in the Hardwaresetup dialog, or be auto assigned.
    /// Many Dla+/ADU2 devices will ship with our defaults for all possible devices and
    /// protocols which are discoverable by this method.
    /// </summary>
    J1962_PINS = 0x8001,    // byte ConByte1 + word ConWord1 + word ConWord2 + word ConWord3 + word ConWord4 + word ConWord5 + word ConWord6 (word[12])
    /// <summary>
    /// This holds a single word.
    /// </summary>
    J1939_PINS = 0x8045,    // word
    J1708_PINS = 0x8046,    // byte[0] = 6 | 18 (id), word[0] = 6 | 18 (id), word[1] = 7 | 19 (+), word[2] = 5 | 17 (-), word[3] = 8 | 20 (sh)
    /// <summary>
    /// Values from 0x00010000 upward exceed 16 bits, so this enum keeps the default int backing
    /// type.
    /// </summary>
    CURRENT_CABLE_ID = 0x00010000,  // byte ValByte[4]
    CAN_TERMINATING_RESISTOR = 0x00010001,
    FW_APP_CRC = 0x00010002,
    BLUETOOTH_PAIRING_MODE = 0x00010003,
    DEVICE_RESET = 0x00010004,
    DB26_PINS = 0x00010010,     // uint32 J1939_hardware_key_pin, uint32 J1939_hardware_key_type
    /// <summary>
    /// The 0x0002xxxx block groups the test and LED settings and runs contiguously from 1 to 8.
    /// </summary>
    LED_SETTINGS = 0x00020001,
    DOIP_TEST_MODE = 0x00020002,
    DOIP_TEST_RESULTS = 0x00020003,

    L_LINE_TEST_RESULTS = 0x00020004,
    SELF_TEST_MODE = 0x00020005,
    SELF_TEST_RESULTS = 0x00020006,

    IO_TEST = 0x00020007,

    BLUETOOTH_TEST = 0x00020008
}
