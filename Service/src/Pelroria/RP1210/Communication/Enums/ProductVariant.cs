/*
 * Hardware revision and variant codes run from 0x00 to 0x04, and Undefined, at 0xffffff, lies far
 * outside that range.
 */
namespace Pelroria.RP1210.Communication.Enums;

public enum ProductVariant
{
    HwRevA1AndB1_UsbOnly_Dla3AndAllisonTranslator3 = 0x00,
    HwRevA1AndB1_Wireless_Dla3 = 0x01,

    HwRevC2_UsbOnly_Dla3 = 0x02,
    HwRevC2_Wireless_Dla3 = 0x03,
    HwRevC2_Wireless_CumminsInline8 = 0x04,
    Undefined = 0xffffff
}
