/*
 * Ioctl identifiers, int-backed, in a low range and a high range.
 */
namespace Pelroria.RP1210.Communication;

public enum RP1210IoctlCommands
{
    GetConfig = 1,
    SetConfig = 2,
    FiveBaudInit = 4,
    FastInit = 5,
    ISO9141KLineOnly = 6,

    GetBusStats = 0x00010000,

    /// <summary>
    /// Implicitly 0x00010001, and EOLConfig below follows at 0x00010002.
    /// </summary>
    ClearBusStats,

    EOLConfig,

    GetPinVoltage = 0x10010
}
