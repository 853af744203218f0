namespace Pelroria.RP1210.Communication;

/// <summary>
/// SetProtocolMode for ISO9141 options
/// </summary>
public enum Iso9141KLineOnly : byte
{
    /// <summary>
    /// Asserts D+ permanently, sets protocol to ISO9141/1427 on K-Line.
    /// </summary>
    KOnly,

    /// <summary>
    /// Deasserts D+ permanently, sets protocol to ISO9141/1427 on L-Line.
    /// </summary>
    LOnly,

    /// <summary>
    /// Asserts D+ at the same time as K-Line and L-Line.
    /// </summary>
    Both
}
