/*
 * Turns an address-claim message into an ECU update that carries the sender's industry group, and
 * stores it through ConnectionMgr.DataStoreMgr.
 */
using Service.Data;

namespace Service.Decoding.J1939
{
    internal class AddressClaimDecoder : DecoderBase
    {
        const int INDUSTRY_GROUP_IDX = 7;
        const int INDUSTRY_GROUP_MASK = 0x70;
        const int INDUSTRY_GROUP_SHIFT = 4;

        public override void DecodeMessage( DataLinkMessage omsg, IMessageObject msgObj )
        {
            if ( omsg is not J1939Message jMsg )
            {
                return;
            }

            short industryGroup = 0;

            // Bits 6-4 of payload byte 7 give a value from 0 to 7; for example 0x1A & 0x70 = 0x10,
            // and 0x10 >> 4 = 1. A payload shorter than 8 bytes throws here, and
            // StandardJ1939Decoder.DecodeMessage catches and logs the exception.
            industryGroup |= ( short )( ( jMsg.Message[INDUSTRY_GROUP_IDX] & INDUSTRY_GROUP_MASK ) >>
                                       INDUSTRY_GROUP_SHIFT );

            ECU ecu = new(
                jMsg.SourceAddress,
                MessageType.J1939_MESSAGE,
                ECUUpdateType.AddressClaim
            )
            {
                IndustryGroup1939 = industryGroup
            };
            ConnectionMgr.DataStoreMgr.AddOrUpdateECU( ecu );
        }
    }
}
