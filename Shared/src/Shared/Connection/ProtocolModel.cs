using Pelroria.RP1210.Communication;

namespace Shared.Connection
{
    /// <summary>
    /// A protocol of the selected device that the program can connect with; Key is its
    /// ConnectionKey. A J1939 channel of a multi-channel device gives its own key and name.
    /// </summary>
    public class ProtocolModel
    {
        public ProtocolModel(ProtocolInfo protocol, string? key = null, string? name = null)
        {
            Protocol = protocol;
            Key = key ?? protocol.ProtocolString;
            Name = name ?? protocol.Description;
        }

        public ProtocolInfo Protocol { get; }

        public string Key { get; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
