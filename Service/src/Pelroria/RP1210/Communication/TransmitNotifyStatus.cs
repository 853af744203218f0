/*
 * NoNotify is 0 and Notify is 1, stored as a short.
 */
namespace Pelroria.RP1210.Communication;

public enum TransmitNotifyStatus : short
{
    NoNotify,
    Notify
}
