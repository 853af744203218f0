/*
 * Adapts the generic decode call to J1587 messages. Input that is not a J1587Message is ignored;
 * any other message is decoded over its whole payload, from offset 0 for MessageSize bytes.
 */
using Service.Data;

namespace Service.Decoding.J1708
{
    internal abstract class J1708DecoderBase : DecoderBase
    {
        public abstract void DecodeMessage( J1587Message msg, int dataOffset, int dataLen, IMessageObject msgObj );

        public override void DecodeMessage( DataLinkMessage omsg, IMessageObject msgObj )
        {
            J1587Message msg = omsg as J1587Message;
            if ( msg is not J1587Message )
            {
                return;
            }
            DecodeMessage( msg, 0, msg.MessageSize, msgObj );
        }
    }
}
