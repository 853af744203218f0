using Service.Data;

namespace Shared.Components
{
    /// <summary>
    /// One ECU of the components list, as the data store held it when the list was updated.
    /// </summary>
    public class ComponentModel
    {
        public ComponentModel(ECU ecu)
        {
            Protocol = ecu.Protocol;
            Source = ecu.Source;
            Name = StringLookup.SourceDescription(ecu.Protocol, (int)ecu.Source);
            Make = ecu.Make;
            Model = ecu.Model;
            SerialNumber = ecu.SerialNumber;
            SoftwareVersion = ecu.SoftwareVersion;
            VIN = ecu.VIN;
            VehicleMake = ecu.VehicleMake;
        }

        public MessageType Protocol { get; }
        public uint Source { get; }
        public string Name { get; }
        public string Make { get; }
        public string Model { get; }
        public string SerialNumber { get; }
        public string SoftwareVersion { get; }
        public string VIN { get; }
        public string VehicleMake { get; }
    }
}
