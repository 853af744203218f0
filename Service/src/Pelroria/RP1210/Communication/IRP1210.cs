/*
 * Contract for a connection to an adapter driver. A client connects with a device ID and a
 * protocol string, then sends and reads messages, issues commands and Ioctls, and queries version,
 * serial number, error text and hardware status. Every method except ReadVersion returns a short
 * status code, which RP1210ErrorCodes, also short-backed, can name. Implementations are
 * disposable.
 */
using System;

namespace Pelroria.RP1210.Communication;

public interface IRP1210 : IDisposable
{
    short Connect(nint hwnd, short deviceId, string protocol, int txBufferSize, int rxBufferSize, AppPacketizingStatus packetizingIncomingMessages);

    bool IsConnected { get; }

    short ClientId { get; }

    bool IsEchoOn { get; }

    string Vendor { get; }

    short Disconnect();

    short SendMessage(byte[] message, short messageSize, TransmitNotifyStatus notifyStatusOnTx, BlockStatus blockOnSend);

    short ReadMessage(ref byte[] message, short bufferSize, BlockStatus blockOnRead);

    /// <summary>
    /// Takes the typed command enum, while the overload below accepts any raw short command number.
    /// </summary>
    short SendCommand(RP1210SendCommands commandNumber, ref byte[] buffer, short size);

    short SendCommand(short commandNumber, ref byte[] buffer, short size);

    short ReadSerialNumber(out string serialNumberString);

    void ReadVersion(out string fpchDllMajorVersion, out string fpchDllMinorVersion, out string fpchApiMajorVersion, out string fpchApiMinorVersion);

    short ReadDetailedVersion(out string fpchApiVersionInf, out string fpchDllVersionInfo, out string fpchFirmwareVersionInfo);

    short GetErrorMsg(short errorCode, out string fpchDescription);

    short GetLastErrorMsg(short errorCode, ref int subErrorCode, out string fpchDescription);

    short GetHardwareStatus(ref byte[] buffer, short bufferSize, BlockStatus blockOnRequest);

    short Ioctl(short clientId, uint ioctlId, nint input, nint output);

    short Ioctl(short clientId, uint ioctlId, SBYTE_ARRAY input, SBYTE_ARRAY output);
}
