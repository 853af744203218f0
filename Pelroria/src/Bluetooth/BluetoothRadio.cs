/*
 * Enumerates the PC's Bluetooth radios, and the devices each radio knows, through the Windows
 * Bluetooth API. FindAllRadios and FindAllDevices both use the API's find-first, find-next,
 * find-close pattern; the find handle serves only the search and is closed at the end. Each
 * BluetoothRadio owns the radio handle its search returned. Each BluetoothDevice it produces keeps
 * a raw copy of that handle for pairing and removal, so the radio must stay undisposed while its
 * devices are used. The nested structs and NativeMethods mirror the native declarations, and their
 * field order and sizes must match for marshalling.
 */
using System.Runtime.InteropServices;

namespace Pelroria;

/// <summary>
/// A Bluetooth radio of this PC, through the Windows Bluetooth API. Dispose closes its handle.
/// </summary>
public sealed class BluetoothRadio : IDisposable
{
    /// <summary>
    /// Radio handle from BluetoothFindFirstRadio or BluetoothFindNextRadio; set to zero once
    /// Dispose closes it.
    /// </summary>
    private IntPtr _handle;

    private BluetoothRadio(IntPtr handle)
    {
        _handle = handle;
    }

    /// <summary>
    /// Every radio of this PC; empty when there is none.
    /// </summary>
    public static List<BluetoothRadio> FindAllRadios()
    {
        var radios = new List<BluetoothRadio>();
        // The API checks dwSize against the struct it expects, so it must hold the marshalled
        // size.
        var findParams = new BLUETOOTH_FIND_RADIO_PARAMS { dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS)) };
        // Returns the search handle and writes the first radio's handle; a zero search handle
        // means no radio was found or the call failed.
        IntPtr find = NativeMethods.BluetoothFindFirstRadio(ref findParams, out IntPtr handle);
        if (find == IntPtr.Zero)
        {
            return radios;
        }

        // A do-while, because the first radio handle came from the find-first call; each later one
        // comes from find-next until it returns false.
        do
        {
            radios.Add(new BluetoothRadio(handle));
        }
        while (NativeMethods.BluetoothFindNextRadio(find, out handle));

        // Closes only the search; the radio handles stay open, owned by the returned
        // BluetoothRadio objects.
        NativeMethods.BluetoothFindRadioClose(find);
        return radios;
    }

    /// <summary>
    /// The devices this radio knows of that any of the flags lets through: authenticated ones,
    /// remembered ones, unknown ones (neither) and connected ones.
    /// </summary>
    public List<BluetoothDevice> FindAllDevices(bool authenticated, bool remembered, bool unknown, bool connected, bool issueInquiry, byte timeoutMultiplier)
    {
        var devices = new List<BluetoothDevice>();
        var searchParams = new BLUETOOTH_DEVICE_SEARCH_PARAMS
        {
            dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_SEARCH_PARAMS)),
            fReturnAuthenticated = authenticated,
            fReturnRemembered = remembered,
            fReturnUnknown = unknown,
            fReturnConnected = connected,
            fIssueInquiry = issueInquiry,
            cTimeoutMultiplier = timeoutMultiplier,
            hRadio = _handle
        };
        // Create sets dwSize, which the API requires on every device struct it fills.
        var info = BLUETOOTH_DEVICE_INFO.Create();
        IntPtr find = NativeMethods.BluetoothFindFirstDevice(ref searchParams, ref info);
        // Zero when no device passes the flags or the search fails; nothing is open yet, so the
        // empty list is returned directly.
        if (find == IntPtr.Zero)
        {
            return devices;
        }

        do
        {
            devices.Add(new BluetoothDevice(_handle, info));
            // The previous struct was copied into the device, so a fresh, sized struct goes to
            // find-next with no fields left over from the last device.
            info = BLUETOOTH_DEVICE_INFO.Create();
        }
        while (NativeMethods.BluetoothFindNextDevice(find, ref info));

        NativeMethods.BluetoothFindDeviceClose(find);
        return devices;
    }

    /// <summary>
    /// Zeroing the handle makes a second Dispose do nothing; devices found through this radio still
    /// hold the closed handle.
    /// </summary>
    public void Dispose()
    {
        if (_handle != IntPtr.Zero)
        {
            NativeMethods.CloseHandle(_handle);
            _handle = IntPtr.Zero;
        }
    }

    #region Windows Bluetooth API

    [StructLayout(LayoutKind.Sequential)]
    internal struct BLUETOOTH_FIND_RADIO_PARAMS
    {
        public uint dwSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct BLUETOOTH_DEVICE_SEARCH_PARAMS
    {
        public uint dwSize;
        [MarshalAs(UnmanagedType.Bool)] public bool fReturnAuthenticated;
        [MarshalAs(UnmanagedType.Bool)] public bool fReturnRemembered;
        [MarshalAs(UnmanagedType.Bool)] public bool fReturnUnknown;
        [MarshalAs(UnmanagedType.Bool)] public bool fReturnConnected;
        [MarshalAs(UnmanagedType.Bool)] public bool fIssueInquiry;
        /// <summary>
        /// Inquiry time in units of 1.28 seconds when fIssueInquiry is set; a value of 4 gives
        /// about 5.1 seconds.
        /// </summary>
        public byte cTimeoutMultiplier;
        public IntPtr hRadio;
    }

    internal static class NativeMethods
    {
        [DllImport("BluetoothApis.dll", SetLastError = true)]
        public static extern IntPtr BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS findParams, out IntPtr radio);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BluetoothFindNextRadio(IntPtr find, out IntPtr radio);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BluetoothFindRadioClose(IntPtr find);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        public static extern IntPtr BluetoothFindFirstDevice(ref BLUETOOTH_DEVICE_SEARCH_PARAMS searchParams, ref BLUETOOTH_DEVICE_INFO deviceInfo);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BluetoothFindNextDevice(IntPtr find, ref BLUETOOTH_DEVICE_INFO deviceInfo);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BluetoothFindDeviceClose(IntPtr find);

        /// <summary>
        /// The passkey is sent as UTF-16, with its length counted in characters; BluetoothDevice
        /// passes a zero parent window.
        /// </summary>
        [DllImport("BluetoothApis.dll", SetLastError = true)]
        public static extern uint BluetoothAuthenticateDevice(IntPtr hwndParent, IntPtr radio, ref BLUETOOTH_DEVICE_INFO deviceInfo,
            [MarshalAs(UnmanagedType.LPWStr)] string? passkey, uint passkeyLength);

        [DllImport("BluetoothApis.dll", SetLastError = true)]
        public static extern uint BluetoothRemoveDevice(ref ulong address);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr handle);
    }

    #endregion
}
