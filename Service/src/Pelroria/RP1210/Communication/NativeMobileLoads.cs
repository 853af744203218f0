/*
 * Binds one set of RP1210 exports, eleven declarations per library, to six native libraries,
 * giving each copy a C# name prefixed with its library while EntryPoint keeps the real export
 * name. Nothing managed is stored here: the native library keeps each client's state under the
 * short id its ClientConnect returns, and the caller passes that id to that library's later calls.
 * The declarations share no state, so an id from one library's ClientConnect goes back only to
 * methods with the same prefix. Each library is loaded only when one of its methods is first
 * called, so an absent library costs nothing until used.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Pelroria.RP1210.Communication
{
    /// <summary>
    /// Every member is static extern, so no instance is needed to use them. A library that cannot
    /// be found raises DllNotFoundException, and an absent export raises
    /// EntryPointNotFoundException, both at the first call of that declaration rather than when
    /// this class loads.
    /// </summary>
    internal class NativeMobileLoads
    {
        #region nuln2

        /// <summary>
        /// EntryPoint names the library's own RP1210 export, without the prefix that keeps the C#
        /// method names apart.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short nuln2r32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        /// <summary>
        /// Closes the session opened by ClientConnect; under RP1210 ClientConnect puts the id in
        /// its short result, with values above 127 being error codes, so a failed connect leaves no
        /// id to disconnect.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short nuln2r32_RP1210_ClientDisconnect(short clientId);

        /// <summary>
        /// errorCode is a short result from another call of this library. No length is passed with
        /// description, so the library relies on the caller's array alone, and it must be big
        /// enough for the longest message text.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short nuln2r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        /// <summary>
        /// Unlike GetErrorMsg, the room in the buffer is passed as infoSize, so it should equal
        /// clientInfo.Length to keep the library's writes inside the array. blockOnRequest is a
        /// short flag passed through unchanged.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short nuln2r32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        /// <summary>
        /// Each StringBuilder is marshalled as a writable character buffer sized from its Capacity,
        /// so callers set enough capacity before the call. With no CharSet given, C# declarations
        /// marshal text as ANSI.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short nuln2r32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        /// <summary>
        /// bufferSize tells the library how much room buffer has. Under RP1210 the short result is
        /// the number of bytes read, or a negative error code. blockOnRead chooses whether the call
        /// waits for a message.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short nuln2r32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        /// <summary>
        /// This call takes no client id and returns nothing, so it can run before any ClientConnect
        /// and gives no error code. Its four buffers are sized from Capacity, as in
        /// ReadDetailedVersion.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void nuln2r32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        /// <summary>
        /// commandNumber selects the command, and messageSize says how many bytes of clientCommand
        /// the library reads as that command's data. Both must agree with what the array holds.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short nuln2r32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        /// <summary>
        /// messageLength sets how many bytes of message are sent, so a value below message.Length
        /// sends only the front of the array. Being a short, it cannot exceed 32767. notify and
        /// block are flags passed through unchanged.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short nuln2r32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        /// <summary>
        /// input and output are raw pointers rather than arrays. The caller allocates the unmanaged
        /// memory, keeps it valid for the whole call and frees it afterwards. ioctlId decides what
        /// the library expects to find there.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short nuln2r32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        /// <summary>
        /// EntryPoint overrides the method name, so this and the four other data-path declarations
        /// below all bind to the same export, NexiqSetDataPath, each in its own library, as the
        /// other declarations bind to their RP1210 exports.
        /// </summary>
        [DllImport("nuln2r32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void nuln2r32_NexiqSetDataPath(string path);

        #endregion

        #region nuln3

        /// <summary>
        /// Repeats the nuln2r32 set with identical signatures, so code that picks a library by
        /// prefix passes the same arguments. Only the library name differs, and it decides which
        /// file the runtime loads, adding .dll on Windows.
        /// </summary>
        [DllImport("nuln3r32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short nuln3r32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("nuln3r32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short nuln3r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("nuln3r32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short nuln3r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("nuln3r32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short nuln3r32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("nuln3r32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short nuln3r32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("nuln3r32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short nuln3r32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        /// <summary>
        /// As with the other ReadVersion copies, nothing is returned, so an empty buffer afterwards
        /// is the only sign that a field was not filled.
        /// </summary>
        [DllImport("nuln3r32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void nuln3r32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("nuln3r32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short nuln3r32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("nuln3r32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short nuln3r32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("nuln3r32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short nuln3r32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        /// <summary>
        /// path is copied to a zero-terminated ANSI string for the call. The void result means a
        /// failure cannot be seen from here.
        /// </summary>
        [DllImport("nuln3r32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void nuln3r32_NexiqSetDataPath(string path);

        #endregion

        #region nblr

        /// <summary>
        /// client is an int while every later client id is a short, so the value passed here is not
        /// the id the other calls take; that id is this method's result.
        /// </summary>
        [DllImport("nblr32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short nblr32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("nblr32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short nblr32_RP1210_ClientDisconnect(short clientId);

        [DllImport("nblr32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short nblr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("nblr32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short nblr32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("nblr32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short nblr32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        /// <summary>
        /// Because bufferSize is a short, one call can offer at most 32767 bytes of room, whatever
        /// the array's length.
        /// </summary>
        [DllImport("nblr32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short nblr32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("nblr32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void nblr32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("nblr32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short nblr32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("nblr32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short nblr32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("nblr32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short nblr32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        /// <summary>
        /// Like the other data-path copies, this one binds only to this library's own
        /// NexiqSetDataPath export, so setting a path through one prefix has no effect on the
        /// others.
        /// </summary>
        [DllImport("nblr32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void nblr32_NexiqSetDataPath(string path);

        #endregion

        #region nbl2

        /// <summary>
        /// With no CallingConvention given, these declarations use the platform default, which is
        /// stdcall on 32-bit Windows. A library whose exports use another convention would corrupt
        /// the stack here.
        /// </summary>
        [DllImport("nbl2r32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short nbl2r32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("nbl2r32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short nbl2r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("nbl2r32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short nbl2r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("nbl2r32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short nbl2r32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("nbl2r32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short nbl2r32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        /// <summary>
        /// The result must be checked before reading buffer, because a negative value means no
        /// bytes were delivered.
        /// </summary>
        [DllImport("nbl2r32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short nbl2r32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("nbl2r32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void nbl2r32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("nbl2r32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short nbl2r32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("nbl2r32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short nbl2r32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("nbl2r32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short nbl2r32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        /// <summary>
        /// The call runs in the caller's thread and blocks it until the library returns.
        /// </summary>
        [DllImport("nbl2r32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void nbl2r32_NexiqSetDataPath(string path);

        #endregion

        #region cil7

        [DllImport("cil7r32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short cil7r32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        /// <summary>
        /// Disconnecting through cil7r32 reaches only sessions opened by
        /// cil7r32_RP1210_ClientConnect, since each library keeps its own client table.
        /// </summary>
        [DllImport("cil7r32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short cil7r32_RP1210_ClientDisconnect(short clientId);

        [DllImport("cil7r32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short cil7r32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("cil7r32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short cil7r32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("cil7r32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short cil7r32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("cil7r32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short cil7r32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("cil7r32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void cil7r32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("cil7r32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short cil7r32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        [DllImport("cil7r32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short cil7r32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        /// <summary>
        /// ioctlId is unsigned, so its values are passed as the uint they are, with no sign change.
        /// </summary>
        [DllImport("cil7r32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short cil7r32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        [DllImport("cil7r32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void cil7r32_NexiqSetDataPath(string path);

        #endregion

        #region cimr

        /// <summary>
        /// cimr32 is resolved by name through the normal library search path. If it is absent, only
        /// calls with this prefix fail, and the other five sets keep working.
        /// </summary>
        [DllImport("cimr32", EntryPoint = "RP1210_ClientConnect")]
        internal static extern short cimr32_RP1210_ClientConnect(
            int client, short deviceId, string protocol, int transmitBufferSize, int receiveBufferSize, short isAppPacketizing);

        [DllImport("cimr32", EntryPoint = "RP1210_ClientDisconnect")]
        internal static extern short cimr32_RP1210_ClientDisconnect(short clientId);

        [DllImport("cimr32", EntryPoint = "RP1210_GetErrorMsg")]
        internal static extern short cimr32_RP1210_GetErrorMsg(short errorCode, byte[] description);

        [DllImport("cimr32", EntryPoint = "RP1210_GetHardwareStatus")]
        internal static extern short cimr32_RP1210_GetHardwareStatus(
            short clientId, byte[] clientInfo, short infoSize, short blockOnRequest);

        [DllImport("cimr32", EntryPoint = "RP1210_ReadDetailedVersion")]
        internal static extern short cimr32_RP1210_ReadDetailedVersion(
            short clientId, StringBuilder fpchApiVersionInfo, StringBuilder fpchDllVersionInfo, StringBuilder fpchFirmwareVersionInfo);

        [DllImport("cimr32", EntryPoint = "RP1210_ReadMessage")]
        internal static extern short cimr32_RP1210_ReadMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, short bufferSize, short blockOnRead);

        [DllImport("cimr32", EntryPoint = "RP1210_ReadVersion")]
        internal static extern void cimr32_RP1210_ReadVersion(
            StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

        [DllImport("cimr32", EntryPoint = "RP1210_SendCommand")]
        internal static extern short cimr32_RP1210_SendCommand(
            short commandNumber, short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] clientCommand, short messageSize);

        /// <summary>
        /// Sending blocks or returns early according to block. The short result is compared against
        /// this library's error codes, which GetErrorMsg with the same prefix turns into text.
        /// </summary>
        [DllImport("cimr32", EntryPoint = "RP1210_SendMessage")]
        internal static extern short cimr32_RP1210_SendMessage(
            short clientId, [In, MarshalAs(UnmanagedType.LPArray)] byte[] message, short messageLength, short notify, short block);

        [DllImport("cimr32", EntryPoint = "RP1210_Ioctl")]
        internal static extern short cimr32_RP1210_Ioctl(
            short clientId, uint ioctlId, System.IntPtr input, System.IntPtr output);

        /// <summary>
        /// This is the last copy of the data-path export, bound to cimr32's own NexiqSetDataPath.
        /// </summary>
        [DllImport("cimr32", EntryPoint = "NexiqSetDataPath")]
        internal static extern void cimr32_NexiqSetDataPath(string path);

        #endregion
    }
}
