using System.Runtime.InteropServices;

namespace Pelroria.RP1210.Communication;

/// <summary>
/// kernel32 functions that load a vendor's RP1210 driver and find its exports.
/// </summary>
internal static class NativeWin32Methods
{
    [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
    internal static extern IntPtr LoadLibrary(string fileName);

    [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    internal static extern IntPtr GetProcAddress(SafeDllHandle module, string procName);

    [DllImport("kernel32", SetLastError = true)]
    internal static extern int FreeLibrary(IntPtr module);
}
