/*
 * Names the short status codes: zero means no error, and every other value here is 128 or higher,
 * with unnamed gaps between ranges.
 */
namespace Pelroria.RP1210.Communication;

public enum RP1210ErrorCodes : short
{
    /// <summary>
    /// Only this value signals success, and all failures are positive, so a test for a non-negative
    /// result would accept errors.
    /// </summary>
    NoErrors = 0,
    DllNotInitialized = 128,
    InvalidClientId = 129,
    ClientAlreadyConnected = 130,
    ClientAreaFull = 131,
    FreeMemory = 132,
    NotEnoughMemory = 133,
    InvalidDevice = 134,
    DeviceInUse = 135,
    InvalidProtocol = 136,
    TxQueueFull = 137,
    TxQueueCorrupt = 138,
    RxQueueFull = 139,
    RxQueueCorrupt = 140,
    MessageTooLong = 141,
    HardwareNotResponding = 142,
    CommandNotSupported = 143,
    InvalidCommand = 144,
    TxMessageStatus = 145,
    AddressClaimFailed = 146,
    CannotSetPriority = 147,
    ClientDisconnected = 148,
    ConnectNotAllowed = 149,
    ChangeModeFailed = 150,
    BusOff = 151,
    CouldNotTxAddressClaimed = 152,
    AddressLost = 153,
    CodeNotFound = 154,
    BlockNotAllowed = 155,
    MultipleClientsConnected = 156,
    AddressNeverClaimed = 157,
    WindowHandleRequired = 158,
    MessageNotSent = 159,
    MaxNotifyExceeded = 160,
    MaxFiltersExceeded = 161,
    HardwareStatusChange = 162,
    /// <summary>
    /// Values jump from 162 to 202 here; a code in the gap cast to this enum keeps its number, but
    /// ToString gives digits rather than a name.
    /// </summary>
    IniFileNotInWinDir = 202,
    IniSectionNotFound = 204,
    IniKeyNotFound = 205,
    InvalidKeyString = 206,
    DeviceNotSupported = 207,
    InvalidPortParam = 208,
    CommandTimedOut = 213,
    OsNotSupported = 220,
    CommandQueueIsFull = 222,
    CannotSetCanBaudrate = 224,
    CannotClaimBroadcastAddress = 225,
    OutOfAddressResources = 226,
    AddressReleaseFailed = 227,
    CommDeviceInUse = 230,
    /// <summary>
    /// Values above 255 still fit the short backing type, up to 749 at the end.
    /// </summary>
    DataLinkConflict = 441,
    AdapterNotResponding = 453,
    CanBaudSetNonstandard = 454,
    MultipleConnectionsNotAllowedNow = 455,
    J1708BaudSetNonstandard = 456,
    J1939BaudSetNonstandard = 457,
    ISO15765BaudSetNonstandard = 458,
    InvalidIoctlId = 600,
    NullParameter = 601,
    HardwareNotSupported = 602,
    CannotDetermineBaudRate = 603,
    DatalinkControlError = 714,
    VehicleVoltageInsufficient = 721,
    ErrAdapterBufferFull = 749
}
