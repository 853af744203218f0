using System.Runtime.InteropServices;

namespace Pelroria;

/// <summary>
/// A Bluetooth device that a radio of this PC knows of.
/// </summary>
public sealed class BluetoothDevice
{
    private readonly IntPtr _radio;
    private BLUETOOTH_DEVICE_INFO _info;

    internal BluetoothDevice(IntPtr radio, BLUETOOTH_DEVICE_INFO info)
    {
        _radio = radio;
        _info = info;
    }

    public string Name => _info.szName;

    /// <summary>
    /// The address as six hex bytes, most significant first: "0A:0B:0C:0D:0E:0F".
    /// </summary>
    public string AddressString
    {
        get
        {
            byte[] bytes = BitConverter.GetBytes(_info.Address).Take(6).Reverse().ToArray();
            return BitConverter.ToString(bytes).Replace('-', ':');
        }
    }

    /// <summary>
    /// True when the PC remembers the device, that is, it is paired.
    /// </summary>
    public bool Remembered => _info.fRemembered;

    /// <summary>
    /// Pairs the PC with the device; returns the Windows error code, 0 on success.
    /// </summary>
    public uint Authenticate(string? passkey)
    {
        return BluetoothRadio.NativeMethods.BluetoothAuthenticateDevice(IntPtr.Zero, _radio, ref _info, passkey, (uint)(passkey?.Length ?? 0));
    }

    /// <summary>
    /// Makes the PC forget the device; returns the Windows error code, 0 on success.
    /// </summary>
    public uint Remove()
    {
        return BluetoothRadio.NativeMethods.BluetoothRemoveDevice(ref _info.Address);
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct SYSTEMTIME
{
    public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
internal struct BLUETOOTH_DEVICE_INFO
{
    public uint dwSize;
    public ulong Address;
    public uint ulClassofDevice;
    [MarshalAs(UnmanagedType.Bool)] public bool fConnected;
    [MarshalAs(UnmanagedType.Bool)] public bool fRemembered;
    [MarshalAs(UnmanagedType.Bool)] public bool fAuthenticated;
    public SYSTEMTIME stLastSeen;
    public SYSTEMTIME stLastUsed;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)] public string szName;

    public static BLUETOOTH_DEVICE_INFO Create()
    {
        return new BLUETOOTH_DEVICE_INFO { dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO)), szName = string.Empty };
    }
}
