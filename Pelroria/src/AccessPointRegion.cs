namespace Pelroria;

/// <summary>
/// The regulatory region whose channels the access point may use.
/// </summary>
public enum AccessPointRegion : byte
{
    Usa = 0,
    Canada = 1,
    Europe = 2,
    Japan = 3,
    Rest_OF_WORLD = 4
}
