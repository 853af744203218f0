/*
 * Same 8-byte packed layout: an unsigned 32-bit parameter ID, then its value.
 */
using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SSTATUS
{
    [MarshalAs(UnmanagedType.U4)]
    public uint ParameterID;

    [MarshalAs(UnmanagedType.U4)]
    public uint Value;
}
