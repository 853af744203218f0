/*
 * Base for decoders that turn one DataLinkMessage into stored data using its IMessageObject.
 */
using Service.Data;

namespace Service.Decoding
{
    public abstract class DecoderBase
    {
        public abstract void DecodeMessage(DataLinkMessage omsg, IMessageObject msgObj);
    }
}
