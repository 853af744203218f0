namespace Pelroria.RP1210.Communication.Enums;

/// <summary>
/// These are byte offsets into a 48-byte EOL record, each derived from the previous field's size.
/// </summary>
public enum EOL_Offset
{
    Serial = 0,                     // Serial number (12 bytes)
    LabelID = Serial + 12,          // L-Label assy number (32 bytes)
    ProductVariant = LabelID + 32,  // Product / product variant (4 bytes)
    /// <summary>
    /// 0 + 12 + 32 + 4 gives 48, the total record length.
    /// </summary>
    End = ProductVariant + 4        // 48
};
