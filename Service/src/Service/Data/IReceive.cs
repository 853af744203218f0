/*
 * Receiver keyed by a connection string that can start and stop receiving.
 */
namespace Service.Data
{
    public interface IReceive
    {
        string ConnKey { get; }
        void StartReceive();
        void StopReceive();
    }
}
