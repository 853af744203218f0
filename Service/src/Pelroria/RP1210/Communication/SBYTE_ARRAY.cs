using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

/// <summary>
/// The RP1210 byte array: a byte count and a pointer to native memory holding the bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct SBYTE_ARRAY
{
    [MarshalAs(UnmanagedType.U4)]
    public uint NumOfBytes;

    public nint BytePtr;
}
