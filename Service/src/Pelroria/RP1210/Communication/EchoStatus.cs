/*
 * Echo switch stored as a short, with Off as 0 and On as 1.
 */
namespace Pelroria.RP1210.Communication;

public enum EchoStatus : short
{
    Off,
    On
}
