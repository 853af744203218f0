/*
 * Off is 0 and On is 1, held in a short.
 */
namespace Pelroria.RP1210.Communication;

public enum AppPacketizingStatus : short
{
    Off,
    On
}
