using Pelroria.RP1210.Communication;

namespace Shared.Connection
{
    /// <summary>
    /// A device of the selected vendor.
    /// </summary>
    public class DeviceModel
    {
        public DeviceModel(Device device)
        {
            Device = device;
        }

        public Device Device { get; }

        public string Name => Device.Name;

        public override string ToString() => Name;
    }
}
