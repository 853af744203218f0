using System.Collections.Generic;

namespace Service.Data
{
    /// <summary>
    /// Concrete implmentation of IDataStoreMgr that stores ECU information collected during normal decoding.
    /// </summary>
    public class DataStoreMgr : IDataStoreMgr
    {
        /// <summary>
        /// Keyed by ECU source address, so there is at most one entry per address.
        /// </summary>
        public Dictionary<uint, ECU> ECUStore;

        /// <summary>
        /// Constructor for DataStoreMgr.
        /// </summary>
        public DataStoreMgr()
        {
            ECUStore = new Dictionary<uint, ECU>();
        }

        /// <summary>
        /// Add or update the given ECU in to this manager. Only the associated property(s) will be updated given the UpdateType flag for the ECU.
        /// </summary>
        /// <param name="ecu"></param>
        public void AddOrUpdateECU(ECU ecu)
        {
            // The first ECU seen for an address is stored as given. Later updates copy only the
            // fields named by their UpdateType onto that stored object, so other fields stay as
            // they were first recorded.
            if (ECUStore.ContainsKey(ecu.Source))
            {
                switch (ecu.UpdateType)
                {
                    case ECUUpdateType.SoftwareId:
                        ECUStore[ecu.Source].SoftwareVersion = ecu.SoftwareVersion;
                        break;
                    case ECUUpdateType.AddressClaim:
                        ECUStore[ecu.Source].IndustryGroup1939 = ecu.IndustryGroup1939;
                        break;
                    case ECUUpdateType.VIN:
                        ECUStore[ecu.Source].VIN = ecu.VIN;
                        ECUStore[ecu.Source].VehicleMake = ecu.VehicleMake;
                        break;
                    case ECUUpdateType.MakeModelSerialNo:
                        ECUStore[ecu.Source].Make = ecu.Make;
                        ECUStore[ecu.Source].Model = ecu.Model;
                        ECUStore[ecu.Source].SerialNumber = ecu.SerialNumber;
                        break;
                    default:
                        // Do nothing!
                        break;
                }
            }
            else
            {
                // The instance passed in is stored as-is, not a copy, so later changes by the
                // caller show up in the store.
                ECUStore.Add(ecu.Source, ecu);
            }
        }
    }
}
