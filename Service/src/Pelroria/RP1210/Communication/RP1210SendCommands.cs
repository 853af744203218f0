// ReSharper disable InconsistentNaming
namespace Pelroria.RP1210.Communication;

/// <summary>
/// The values are not in numeric order; for example SetBlockTimeout is 215 and SetJ1708Baud is 305,
/// both placed before 39.
/// </summary>
public enum RP1210SendCommands : short
{
    ResetDevice = 0,
    SetAllFilterStatesToPass = 3,
    SetMessageFilteringForJ1939 = 4,
    SetMessageFilteringForCAN = 5,
    SetMessageFilteringForJ1708 = 7,
    SetMessageFilteringForJ1850 = 8,
    SetMessageFilteringForISO15765 = 9,
    GenericDriverCommand = 14,
    SetJ1708Mode = 15,
    EchoTransmittedMessages = 16,
    SetAllFiltersStatesToDiscard = 17,
    SetMessageReceive = 18,
    ProtectJ1939Address = 19,
    SetBroadcastForJ1708 = 20,
    SetBroadcastForCAN = 21,
    SetBroadcastForJ1939 = 22,
    SetBroadcastForJ1850 = 23,
    SetJ1708FilterType = 24,
    SetJ1939FilterType = 25,
    SetCANFilterType = 26,
    SetJ1939InterpacketTime = 27,
    SetMaxErrorMsgSize = 28,
    DisallowFurtherConnections = 29,
    SetJ1850FilterType = 30,
    ReleaseJ1939Address = 31,
    SetISO15765FilterType = 32,
    SetBroadcastForISO15765 = 33,
    SetISO15765FlowControl = 34,
    ClearISO15765FlowControl = 35,
    SetJ1939Baud = 37,
    SetISO15765Baud = 38,
    SetBlockTimeout = 215,
    SetJ1708Baud = 305,
    FlushTxRxBuffers = 39,
    SetBroadcastForKwp2000 = 41,
    SetBroadcastForISO9141 = 42,
    GetProtocolConnectionSpeed = 45,  // "B-05: GetProtocolConnectionSpeed - J2534-2 inclusion for RP 1210C"

    // ...and these commands don't map to API commands:
    SetISO9141KWP2000Mode = 46,
    /// <summary>
    /// Values 46 to 48 continue right after GetProtocolConnectionSpeed at 45.
    /// </summary>
    SetCANBaud = 47,

    /// <summary>
    /// Wireless connectivity testing (tri radio module)
    /// </summary>
    GetWirelessState = 48,

    /// <summary>
    /// Serial downloader mode
    /// </summary>
    EnterSerialDownloaderMode = 303,

    /// <summary>
    /// Every value must fit in a short because the enum is passed as a 16-bit command number.
    /// </summary>
    GetWlanModuleType = 308
};
