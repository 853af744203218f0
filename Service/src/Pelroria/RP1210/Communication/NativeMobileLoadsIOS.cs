/*
 * Declares P/Invoke bindings to native RP1210 functions that are linked into the app itself, which
 * is what the "__Internal" library name means on iOS. There are six groups, each named by a symbol
 * prefix. Every group exposes the same ten functions with identical signatures, so a caller picks
 * one prefix and uses only that group's set for a session. The short return codes flow back to
 * checks like those in Rp1210Extensions, which turn failures into RP1210Exception. The client id
 * from ClientConnect is narrowed to short and passed to every later per-client call in the same
 * group.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// Holds only static extern declarations, with no state or logic, so each call goes straight to
    /// native code. Handles and buffers belong to the caller, and a buffer must stay alive for the
    /// length of the call.
    /// </summary>
    internal class NativeMobileLoadsIOS
    {
        /// <summary>
        /// The protocol string is marshaled with the default ANSI charset as a null-terminated char
        /// pointer. Rp1210Extensions counts a return of 0 through 127 as a valid client id and
        /// anything else as an error code. For example, 3 is a client to reuse in later calls,
        /// while 128 or a negative value should go to GetErrorMsg.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_ClientConnect")]
        internal static extern short nuln2r32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        /// <summary>
        /// Takes the short id returned by this group's ClientConnect. An id from another prefix
        /// group belongs to a different native library, so it should not be passed here.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_ClientDisconnect")]
        internal static extern short nuln2r32_RP1210_ClientDisconnect(short clientId);

        /// <summary>
        /// The native side writes the text into the caller's byte array. The array must be
        /// allocated large enough beforehand, because its length is not passed and the marshaler
        /// cannot grow it. The caller then decodes the bytes into a string.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_GetErrorMsg")]
        internal static extern short nuln2r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        /// <summary>
        /// The infoSize argument should equal the length of clientInfo. Since it is a short, the
        /// largest buffer it can describe is 32767 bytes. The blockOnRequest value is passed
        /// through unchanged to the native function.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_GetHardwareStatus")]
        internal static extern short nuln2r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        /// <summary>
        /// The marshaler hands each StringBuilder to native code as a writable buffer sized to its
        /// Capacity and copies the text back afterwards. Each one therefore needs enough capacity
        /// set first. Rp1210Extensions treats only a return of 0 as success.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_ReadDetailedVersion")]
        internal static extern short nuln2r32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        /// <summary>
        /// The buffer's contents are whatever the native side wrote, and bufferSize should equal
        /// buffer.Length. Rp1210Extensions treats any non-negative return as success and a negative
        /// one as an error code.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_ReadMessage")]
        internal static extern short nuln2r32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        /// <summary>
        /// Unlike the other functions this returns void, so there is no status to check. Success
        /// can only be judged from what was written into the four StringBuilder buffers, which need
        /// enough capacity beforehand.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_ReadVersion")]
        internal static extern void nuln2r32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        /// <summary>
        /// The commandNumber is a short. Rp1210Extensions casts an RP1210SendCommands value to
        /// short before checking the result. Only a return of 0 counts as success there, and
        /// messageSize should be the count of bytes in clientCommand.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_SendCommand")]
        internal static extern short nuln2r32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        /// <summary>
        /// The messageLength is a short, so messages above 32767 bytes cannot be described. The
        /// notify and block flags go to the native call unchanged.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_SendMessage")]
        internal static extern short nuln2r32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        /// <summary>
        /// The input and output are raw native-sized pointers. The caller must allocate them, keep
        /// them valid during the call and free them afterwards. Only a return of 0 counts as
        /// success in Rp1210Extensions.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln2r32_RP1210_Ioctl")]
        internal static extern short nuln2r32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);

        /// <summary>
        /// Begins the second prefix group, whose ten declarations mirror the first group's
        /// parameter for parameter. Each EntryPoint string must match the native symbol exactly, or
        /// the binding cannot be resolved when it is called.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_ClientConnect")]
        internal static extern short nuln3r32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_ClientDisconnect")]
        internal static extern short nuln3r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_GetErrorMsg")]
        internal static extern short nuln3r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_GetHardwareStatus")]
        internal static extern short nuln3r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_ReadDetailedVersion")]
        internal static extern short nuln3r32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_ReadMessage")]
        internal static extern short nuln3r32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_ReadVersion")]
        internal static extern void nuln3r32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_SendCommand")]
        internal static extern short nuln3r32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_SendMessage")]
        internal static extern short nuln3r32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("__Internal", EntryPoint = "nuln3r32_RP1210_Ioctl")]
        internal static extern short nuln3r32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);

        /// <summary>
        /// Begins the third prefix group. Its signatures and return-code meanings are the same as
        /// those of the earlier groups.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_ClientConnect")]
        internal static extern short nblr32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_ClientDisconnect")]
        internal static extern short nblr32_RP1210_ClientDisconnect(short clientId);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_GetErrorMsg")]
        internal static extern short nblr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_GetHardwareStatus")]
        internal static extern short nblr32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_ReadDetailedVersion")]
        internal static extern short nblr32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_ReadMessage")]
        internal static extern short nblr32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_ReadVersion")]
        internal static extern void nblr32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_SendCommand")]
        internal static extern short nblr32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_SendMessage")]
        internal static extern short nblr32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("__Internal", EntryPoint = "nblr32_RP1210_Ioctl")]
        internal static extern short nblr32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);

        /// <summary>
        /// Begins the fourth prefix group. Its parameters, buffer sizing rules and return-code
        /// checks all match the other groups.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_ClientConnect")]
        internal static extern short nbl2r32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_ClientDisconnect")]
        internal static extern short nbl2r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_GetErrorMsg")]
        internal static extern short nbl2r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_GetHardwareStatus")]
        internal static extern short nbl2r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_ReadDetailedVersion")]
        internal static extern short nbl2r32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_ReadMessage")]
        internal static extern short nbl2r32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_ReadVersion")]
        internal static extern void nbl2r32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_SendCommand")]
        internal static extern short nbl2r32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_SendMessage")]
        internal static extern short nbl2r32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("__Internal", EntryPoint = "nbl2r32_RP1210_Ioctl")]
        internal static extern short nbl2r32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);

        /// <summary>
        /// Begins the fifth prefix group, with the same ten functions in the same order.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_ClientConnect")]
        internal static extern short cil7r32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_ClientDisconnect")]
        internal static extern short cil7r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_GetErrorMsg")]
        internal static extern short cil7r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_GetHardwareStatus")]
        internal static extern short cil7r32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_ReadDetailedVersion")]
        internal static extern short cil7r32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_ReadMessage")]
        internal static extern short cil7r32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_ReadVersion")]
        internal static extern void cil7r32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_SendCommand")]
        internal static extern short cil7r32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_SendMessage")]
        internal static extern short cil7r32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("__Internal", EntryPoint = "cil7r32_RP1210_Ioctl")]
        internal static extern short cil7r32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);

        /// <summary>
        /// Begins the sixth and last prefix group. Client ids from its ClientConnect are meant only
        /// for the calls below that share its prefix.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_ClientConnect")]
        internal static extern short cimr32_RP1210_ClientConnect(int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_ClientDisconnect")]
        internal static extern short cimr32_RP1210_ClientDisconnect(short clientId);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_GetErrorMsg")]
        internal static extern short cimr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_GetHardwareStatus")]
        internal static extern short cimr32_RP1210_GetHardwareStatus(short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_ReadDetailedVersion")]
        internal static extern short cimr32_RP1210_ReadDetailedVersion(short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_ReadMessage")]
        internal static extern short cimr32_RP1210_ReadMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_ReadVersion")]
        internal static extern void cimr32_RP1210_ReadVersion(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_SendCommand")]
        internal static extern short cimr32_RP1210_SendCommand(short commandNumber, short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_SendMessage")]
        internal static extern short cimr32_RP1210_SendMessage(short clientId, [In][MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        /// <summary>
        /// Its pointer rules match the other Ioctl bindings: both pointers are owned by the caller,
        /// and 0 alone is treated as success.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "cimr32_RP1210_Ioctl")]
        internal static extern short cimr32_RP1210_Ioctl(short clientId, uint ioctlId, nint input, nint output);
    }
}
