/*
 * Eight short-backed codes numbered 0 through 7 in declaration order.
 */
namespace Pelroria.RP1210.Communication;

public enum LogCodes : short
{
    Rx,
    Ec,
    Er,
    Tx,
    wt,
    cm,
    sc,
    gc
}
