/*
 * Raw is 0 and Converted is 1, stored as a short.
 */
namespace Pelroria.RP1210.Communication;

public enum J1708Modes : short
{
    Raw,
    Converted
}
