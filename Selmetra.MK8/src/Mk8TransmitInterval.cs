/*
 * Transmit intervals whose value equals the number in the name, in steps of 30 from 30 to 300; 0
 * has no member.
 */
namespace Selmetra.MK8
{
    public enum Mk8TransmitInterval
    {
        TX_30_s = 30,
        TX_60_s = 60,
        TX_90_s = 90,
        TX_120_s = 120,
        TX_150_s = 150,
        TX_180_s = 180,
        TX_210_s = 210,
        TX_240_s = 240,
        TX_270_s = 270,
        TX_300_s = 300
    }
}
