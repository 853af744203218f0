/*
 * Loads a vendor's RP1210 driver by file name, and the constructor binds each RP1210_* export once
 * to a StdCall delegate field. Every public call goes through Export, so a missing export fails
 * only when that particular call is made. Connect stores the client ID the driver returns, and
 * most other calls pass that ClientId, so before a successful Connect they hand the driver -1.
 * String results come back through fixed-size buffers that are then copied into managed strings.
 * Dispose disconnects a connected client before releasing the DLL handle.
 */
using System.Runtime.InteropServices;
using System.Text;
using Service.Helpers;

namespace Pelroria.RP1210.Communication;

/// <summary>
/// The program's RP1210 client: loads a vendor's driver, &lt;VendorID&gt;.dll, and calls its RP1210_*
/// exports. Exports the driver lacks are bound as null and throw EntryPointNotFoundException when
/// called.
/// </summary>
public sealed class RP1210Impl : IRP1210
{
    /// <summary>
    /// Byte size of the description buffers for the two error-message calls; AsciiZ stops at the
    /// first zero byte in them.
    /// </summary>
    private const int ERROR_MESSAGE_SIZE = 80;
    /// <summary>
    /// Capacity of every StringBuilder handed to the serial-number and version exports, which write
    /// into it.
    /// </summary>
    private const int VERSION_STRING_SIZE = 256;

    #region Driver exports

    /// <summary>
    /// The delegates mirror the driver exports with StdCall; the protocol string goes out as an
    /// ANSI pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short ClientConnectFn(IntPtr hwnd, short deviceId, [MarshalAs(UnmanagedType.LPStr)] string protocol, int txBufferSize, int rxBufferSize, short isAppPacketizing);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short ClientDisconnectFn(short clientId);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short SendMessageFn(short clientId, [In] byte[] message, short messageSize, short notifyStatusOnTx, short blockOnSend);

    /// <summary>
    /// The array is [In, Out] so the bytes the driver writes come back into the caller's array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short ReadMessageFn(short clientId, [In, Out] byte[] message, short bufferSize, short blockOnRead);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short SendCommandFn(short commandNumber, short clientId, [In, Out] byte[]? clientCommand, short messageSize);

    /// <summary>
    /// A StringBuilder is marshalled as a writable character buffer of its capacity.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short ReadSerialNumberFn(short clientId, StringBuilder serialNumber);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void ReadVersionFn(StringBuilder dllMajor, StringBuilder dllMinor, StringBuilder apiMajor, StringBuilder apiMinor);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short ReadDetailedVersionFn(short clientId, StringBuilder apiVersionInfo, StringBuilder dllVersionInfo, StringBuilder firmwareVersionInfo);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short GetErrorMsgFn(short errorCode, [Out] byte[] description);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short GetLastErrorMsgFn(short errorCode, ref int subErrorCode, [Out] byte[] description, short clientId);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short GetHardwareStatusFn(short clientId, [In, Out] byte[] clientInfo, short infoSize, short blockOnRequest);

    /// <summary>
    /// Takes raw pointers: the callers below marshal the input and output structures themselves and
    /// own that memory.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate short IoctlFn(short clientId, uint ioctlId, IntPtr input, IntPtr output);

    private readonly SafeDllHandle _dll;
    /// <summary>
    /// Each of these fields is null when the driver lacks that export.
    /// </summary>
    private readonly ClientConnectFn? _clientConnect;
    private readonly ClientDisconnectFn? _clientDisconnect;
    private readonly SendMessageFn? _sendMessage;
    private readonly ReadMessageFn? _readMessage;
    private readonly SendCommandFn? _sendCommand;
    private readonly ReadSerialNumberFn? _readSerialNumber;
    private readonly ReadVersionFn? _readVersion;
    private readonly ReadDetailedVersionFn? _readDetailedVersion;
    private readonly GetErrorMsgFn? _getErrorMsg;
    private readonly GetLastErrorMsgFn? _getLastErrorMsg;
    private readonly GetHardwareStatusFn? _getHardwareStatus;
    private readonly IoctlFn? _ioctl;

    #endregion

    public RP1210Impl(string vendorId)
    {
        Vendor = vendorId;
        // Only the file name is given, so Windows finds the DLL through its usual library search
        // order.
        _dll = new SafeDllHandle(NativeWin32Methods.LoadLibrary(vendorId + ".dll"), true);
        // Throwing here means no instance can exist without a loaded driver.
        if (_dll.IsInvalid)
        {
            throw new DllNotFoundException($"The RP1210 driver {vendorId}.dll could not be loaded.");
        }

        _clientConnect = Bind<ClientConnectFn>("RP1210_ClientConnect");
        _clientDisconnect = Bind<ClientDisconnectFn>("RP1210_ClientDisconnect");
        _sendMessage = Bind<SendMessageFn>("RP1210_SendMessage");
        _readMessage = Bind<ReadMessageFn>("RP1210_ReadMessage");
        _sendCommand = Bind<SendCommandFn>("RP1210_SendCommand");
        _readSerialNumber = Bind<ReadSerialNumberFn>("RP1210_ReadSerialNumber");
        _readVersion = Bind<ReadVersionFn>("RP1210_ReadVersion");
        _readDetailedVersion = Bind<ReadDetailedVersionFn>("RP1210_ReadDetailedVersion");
        _getErrorMsg = Bind<GetErrorMsgFn>("RP1210_GetErrorMsg");
        _getLastErrorMsg = Bind<GetLastErrorMsgFn>("RP1210_GetLastErrorMsg");
        _getHardwareStatus = Bind<GetHardwareStatusFn>("RP1210_GetHardwareStatus");
        _ioctl = Bind<IoctlFn>("RP1210_Ioctl");
    }

    /// <summary>
    /// GetProcAddress returns zero for a missing export, which becomes a null delegate instead of
    /// an error at load.
    /// </summary>
    private T? Bind<T>(string export) where T : Delegate
    {
        IntPtr address = NativeWin32Methods.GetProcAddress(_dll, export);
        return address == IntPtr.Zero ? null : (T)Marshal.GetDelegateForFunctionPointer(address, typeof(T));
    }

    /// <summary>
    /// Raises the exception at the point of use, naming both the DLL and the export.
    /// </summary>
    private T Export<T>(T? function, string export) where T : Delegate
    {
        return function ?? throw new EntryPointNotFoundException($"{Vendor}.dll does not export {export}.");
    }

    /// <summary>
    /// The IDs listed under [RP1210Support] APIImplementations of RP121032.ini in the Windows
    /// folder, one Vendor each; a vendor whose INI cannot be read is left out.
    /// </summary>
    public static List<Vendor> GetInstalledDriverImplementations()
    {
        var vendors = new List<Vendor>();
        // The path is fixed to C:\Windows\RP121032.ini, and the setting is a comma-separated list
        // of vendor IDs.
        string implementations = IniFileHelper.GetSetting(Path.Combine(@"C:\Windows", "RP121032.ini"), "RP1210Support", "APIImplementations");
        foreach (string vendorId in implementations.Split(','))
        {
            // Blank entries are skipped, so "A, ,B" yields vendors A and B, and an empty setting
            // yields none.
            if (vendorId.Trim().Length == 0)
            {
                continue;
            }

            // When a vendor's constructor throws, the error is only traced, so one broken entry
            // does not stop the rest from loading.
            try
            {
                vendors.Add(new Vendor(vendorId.Trim()));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        return vendors;
    }

    public string Vendor { get; }

    public bool IsConnected { get; private set; }

    /// <summary>
    /// Holds -1 until a Connect succeeds, and returns to -1 after a failed Connect.
    /// </summary>
    public short ClientId { get; private set; } = -1;

    /// <summary>
    /// Reset by Connect, and set only by a successful EchoTransmittedMessages command.
    /// </summary>
    public bool IsEchoOn { get; private set; }

    public short Connect(short deviceId, string protocol)
    {
        // Short form of Connect: no window handle, zero buffer sizes and application packetizing
        // off.
        return Connect(IntPtr.Zero, deviceId, protocol, 0, 0, AppPacketizingStatus.Off);
    }

    public short Connect(nint hwnd, short deviceId, string protocol, int txBufferSize, int rxBufferSize, AppPacketizingStatus packetizingIncomingMessages)
    {
        // The driver returns either a client ID or an error code in the same short.
        short ret = Export(_clientConnect, "RP1210_ClientConnect")(hwnd, deviceId, protocol, txBufferSize, rxBufferSize, (short)packetizingIncomingMessages);
        // The extension decides whether ret is a client ID; only then does ClientId take it,
        // otherwise ClientId goes back to -1.
        IsConnected = this.IsConnectReturnCodeValidNoThrow(ret);
        ClientId = IsConnected ? ret : (short)-1;
        // A new client has had no echo command sent through this object, so the tracked echo state
        // is cleared.
        IsEchoOn = false;
        return ret;
    }

    public short Disconnect()
    {
        // Without a connection, the driver is not called and InvalidClientId is returned.
        if (!IsConnected)
        {
            return (short)RP1210ErrorCodes.InvalidClientId;
        }

        // Cleared before the driver call, so even if that call throws, the object counts as
        // disconnected and Dispose does not try again.
        IsConnected = false;
        return Export(_clientDisconnect, "RP1210_ClientDisconnect")(ClientId);
    }

    public short SendMessage(byte[] message, short messageSize, TransmitNotifyStatus notifyStatusOnTx, BlockStatus blockOnSend)
    {
        return Export(_sendMessage, "RP1210_SendMessage")(ClientId, message, messageSize, (short)notifyStatusOnTx, (short)blockOnSend);
    }

    public short ReadMessage(ref byte[] message, short bufferSize, BlockStatus blockOnRead)
    {
        return Export(_readMessage, "RP1210_ReadMessage")(ClientId, message, bufferSize, (short)blockOnRead);
    }

    public short SendCommand(RP1210SendCommands commandNumber, ref byte[] buffer, short size)
    {
        short ret = SendCommand((short)commandNumber, ref buffer, size);
        // Echo state follows the first buffer byte of a successful echo command: [1] turns it on,
        // while [0], null or an empty buffer turn it off.
        if (commandNumber == RP1210SendCommands.EchoTransmittedMessages && ret == 0)
        {
            IsEchoOn = buffer != null && buffer.Length > 0 && buffer[0] != 0;
        }

        return ret;
    }

    public short SendCommand(short commandNumber, ref byte[] buffer, short size)
    {
        // The buffer goes to the driver as [In, Out], so any reply bytes land in the same array;
        // the array reference itself is not replaced.
        return Export(_sendCommand, "RP1210_SendCommand")(commandNumber, ClientId, buffer, size);
    }

    public short ReadSerialNumber(out string serialNumberString)
    {
        var serialNumber = new StringBuilder(VERSION_STRING_SIZE);
        short ret = Export(_readSerialNumber, "RP1210_ReadSerialNumber")(ClientId, serialNumber);
        serialNumberString = serialNumber.ToString();
        return ret;
    }

    public void ReadVersion(out string fpchDllMajorVersion, out string fpchDllMinorVersion, out string fpchApiMajorVersion, out string fpchApiMinorVersion)
    {
        var dllMajor = new StringBuilder(VERSION_STRING_SIZE);
        var dllMinor = new StringBuilder(VERSION_STRING_SIZE);
        var apiMajor = new StringBuilder(VERSION_STRING_SIZE);
        var apiMinor = new StringBuilder(VERSION_STRING_SIZE);
        // This export takes no client ID, so it works before Connect.
        Export(_readVersion, "RP1210_ReadVersion")(dllMajor, dllMinor, apiMajor, apiMinor);
        fpchDllMajorVersion = dllMajor.ToString();
        fpchDllMinorVersion = dllMinor.ToString();
        fpchApiMajorVersion = apiMajor.ToString();
        fpchApiMinorVersion = apiMinor.ToString();
    }

    public short ReadDetailedVersion(out string fpchApiVersionInf, out string fpchDllVersionInfo, out string fpchFirmwareVersionInfo)
    {
        var api = new StringBuilder(VERSION_STRING_SIZE);
        var dll = new StringBuilder(VERSION_STRING_SIZE);
        var firmware = new StringBuilder(VERSION_STRING_SIZE);
        short ret = Export(_readDetailedVersion, "RP1210_ReadDetailedVersion")(ClientId, api, dll, firmware);
        fpchApiVersionInf = api.ToString();
        fpchDllVersionInfo = dll.ToString();
        fpchFirmwareVersionInfo = firmware.ToString();
        return ret;
    }

    public short GetErrorMsg(short errorCode, out string fpchDescription)
    {
        var description = new byte[ERROR_MESSAGE_SIZE];
        short ret = Export(_getErrorMsg, "RP1210_GetErrorMsg")(errorCode, description);
        fpchDescription = AsciiZ(description);
        return ret;
    }

    public short GetLastErrorMsg(short errorCode, ref int subErrorCode, out string fpchDescription)
    {
        var description = new byte[ERROR_MESSAGE_SIZE];
        // Unlike GetErrorMsg, this export also takes the current ClientId.
        short ret = Export(_getLastErrorMsg, "RP1210_GetLastErrorMsg")(errorCode, ref subErrorCode, description, ClientId);
        fpchDescription = AsciiZ(description);
        return ret;
    }

    public short GetHardwareStatus(ref byte[] buffer, short bufferSize, BlockStatus blockOnRequest)
    {
        return Export(_getHardwareStatus, "RP1210_GetHardwareStatus")(ClientId, buffer, bufferSize, (short)blockOnRequest);
    }

    /// <summary>
    /// The caller owns and frees the memory that both pointers refer to.
    /// </summary>
    public short Ioctl(short clientId, uint ioctlId, nint input, nint output)
    {
        return Export(_ioctl, "RP1210_Ioctl")(clientId, ioctlId, input, output);
    }

    /// <summary>
    /// Passes both arrays to the driver by pointer; the driver reads or fills the bytes they point
    /// to.
    /// </summary>
    public short Ioctl(short clientId, uint ioctlId, SBYTE_ARRAY input, SBYTE_ARRAY output)
    {
        // Both structs are copied to unmanaged memory so the driver receives pointers to them; the
        // bytes their BytePtr fields point to remain the caller's to allocate and free.
        IntPtr inputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SBYTE_ARRAY)));
        IntPtr outputPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SBYTE_ARRAY)));
        try
        {
            // fDeleteOld is false because the freshly allocated memory holds no earlier structure
            // to release.
            Marshal.StructureToPtr(input, inputPtr, false);
            Marshal.StructureToPtr(output, outputPtr, false);
            return Ioctl(clientId, ioctlId, inputPtr, outputPtr);
        }
        finally
        {
            // Freed in finally even when the driver call throws; the driver must not keep these
            // pointers after it returns.
            Marshal.FreeHGlobal(inputPtr);
            Marshal.FreeHGlobal(outputPtr);
        }
    }

    private static string AsciiZ(byte[] bytes)
    {
        // Stops at the first zero byte, so "OK\0..." gives "OK"; a buffer with no zero byte is
        // decoded whole.
        int length = Array.IndexOf(bytes, (byte)0);
        return Encoding.ASCII.GetString(bytes, 0, length < 0 ? bytes.Length : length);
    }

    public void Dispose()
    {
        // The client is disconnected first because its exports live in the DLL that is released
        // just after.
        if (IsConnected)
        {
            Disconnect();
        }

        _dll.Dispose();
    }
}
