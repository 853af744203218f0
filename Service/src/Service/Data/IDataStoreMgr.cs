/*
 * Single-method store contract that adds an ECU record or updates it.
 */
namespace Service.Data
{
    public interface IDataStoreMgr
    {
        void AddOrUpdateECU(ECU ecu);
    }
}
