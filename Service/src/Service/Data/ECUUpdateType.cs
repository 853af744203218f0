/*
 * Kind of ECU update: None is 0, then SoftwareId 1 through VIN 4.
 */
namespace Service.Data
{
    public enum ECUUpdateType
    {
        None = 0,
        SoftwareId,
        MakeModelSerialNo,
        AddressClaim,
        VIN
    }
}
