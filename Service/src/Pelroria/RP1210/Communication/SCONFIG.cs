/*
 * Packed 8-byte pair of an unsigned 32-bit parameter and its value.
 */
using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SCONFIG
{
    [MarshalAs(UnmanagedType.U4)]
    public uint Parameter;

    [MarshalAs(UnmanagedType.U4)]
    public uint Value;
}
