/*
 * Read-only view of a message object's PID or PGN number and its decoder string.
 */
namespace Service.Data
{
    public interface IMessageObject
    {
        int PID_PGN { get; }
        string Decoder { get; }
    }
}
