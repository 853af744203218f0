/*
 * Two enums: message protocol kinds, and PID 192 states running from invalid through needing more
 * sections to complete.
 */
namespace Service.Data
{
    public enum MessageType
    {
        J1587_MESSAGE,
        J1939_MESSAGE,
        J1939_MESSAGE_BOTTOM
    }

    public enum PID192Status
    {
        PID192_INVALID,
        PID192_NEED_MORE_SECTIONS,
        PID192_COMPLETE
    }
}
