/*
 * A count plus a pointer; with Pack 1 it is 8 bytes in 32-bit processes and 12 in 64-bit ones.
 */
using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SSTATUS_LIST_No_Alloc
{
    [MarshalAs(UnmanagedType.U4)]
    public uint NumOfParams;

    public nint StatusPtr;
}
