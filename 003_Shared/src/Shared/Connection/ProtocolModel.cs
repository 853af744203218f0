using Pelroria.RP1210.Communication;

namespace Shared.Connection
{
    /// <summary>
    /// A protocol of the selected device that the program can connect with; Key is its
    /// ConnectionKey.
    /// </summary>
    public class ProtocolModel
    {
        public ProtocolModel(ProtocolInfo protocol)
        {
            Protocol = protocol;
        }

        public ProtocolInfo Protocol { get; }

        public string Key => Protocol.ProtocolString;

        public string Name => Protocol.Description;

        public override string ToString() => Name;
    }
}
