/*
 * Two-state blocking flag stored as a short: Off is 0, On is 1.
 */
namespace Pelroria.RP1210.Communication;

public enum BlockStatus : short
{
    Off,
    On
}
