using System.Runtime.InteropServices;
using System.Text;

namespace Pelroria.RP1210.Communication;

/// <summary>
/// Ioctl requests of the wireless adapters: selecting the wireless device the driver talks to,
/// and setting one configuration parameter.
/// </summary>
public static class IoctlHelper
{
    private const uint SELECT_DEVICE = 0x00030001;
    private const uint GET_SELECTED_DEVICE = 0x00030002;
    private const int DEVICE_NAME_SIZE = 256;

    /// <summary>
    /// Makes the named wireless device the one the driver connects to.
    /// </summary>
    public static short SelectDevice(RP1210Impl rp1210, string deviceName)
    {
        byte[] name = Encoding.ASCII.GetBytes(deviceName + "\0");
        IntPtr buffer = Marshal.AllocHGlobal(name.Length);
        try
        {
            Marshal.Copy(name, 0, buffer, name.Length);
            var input = new SBYTE_ARRAY { NumOfBytes = (uint)name.Length, BytePtr = buffer };
            return rp1210.Ioctl(rp1210.ClientId, SELECT_DEVICE, input, new SBYTE_ARRAY());
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// The name of the wireless device the driver connects to; empty when the request fails.
    /// </summary>
    public static short GetSelectedDevice(RP1210Impl rp1210, out string deviceName)
    {
        IntPtr buffer = Marshal.AllocHGlobal(DEVICE_NAME_SIZE);
        try
        {
            Marshal.WriteByte(buffer, 0);
            var output = new SBYTE_ARRAY { NumOfBytes = DEVICE_NAME_SIZE, BytePtr = buffer };
            short ret = rp1210.Ioctl(rp1210.ClientId, GET_SELECTED_DEVICE, new SBYTE_ARRAY(), output);
            deviceName = ret == 0 ? Marshal.PtrToStringAnsi(buffer) ?? string.Empty : string.Empty;
            return ret;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Sets one configuration parameter on the connected client (RP1210 Ioctl SetConfig with a
    /// one-entry list); returns the RP1210 status.
    /// </summary>
    public static short IoctlSetConfig(this IRP1210 rp1210, SCONFIG config)
    {
        IntPtr configPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SCONFIG)));
        // SCONFIG_LIST: the parameter count, then the pointer at its natural alignment.
        IntPtr list = Marshal.AllocHGlobal(2 * IntPtr.Size);
        try
        {
            Marshal.StructureToPtr(config, configPtr, false);
            Marshal.WriteInt32(list, 0, 1);
            Marshal.WriteIntPtr(list, IntPtr.Size, configPtr);
            return rp1210.Ioctl(rp1210.ClientId, (uint)RP1210IoctlCommands.SetConfig, list, IntPtr.Zero);
        }
        finally
        {
            Marshal.FreeHGlobal(list);
            Marshal.FreeHGlobal(configPtr);
        }
    }
}
