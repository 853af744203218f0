using Pelroria.RP1210.Communication;

namespace Shared.Connection
{
    /// <summary>
    /// An installed RP1210 vendor as the adapter choices show it.
    /// </summary>
    public class VendorModel
    {
        public VendorModel(Vendor vendor)
        {
            Vendor = vendor;
        }

        public Vendor Vendor { get; }

        public string Name => Vendor.Name;

        public override string ToString() => Name;
    }
}
