/*
 * Packed interop struct of 7 bytes with no padding: PinBase at offset 0, MessageCode at 1 and
 * PinVoltage at 5.
 */
using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct PIN_VOLTAGE
{
    [MarshalAs(UnmanagedType.U1)]
    public byte PinBase;

    [MarshalAs(UnmanagedType.U4)]
    public uint MessageCode;

    [MarshalAs(UnmanagedType.U2)]
    public ushort PinVoltage;
}
