/*
 * Byte-sized codes telling a THREE_PHASE clamp sensor from a THREE_SINGLE_PHASE one; 0 has no
 * member.
 */
namespace Selmetra.MK8
{
    public enum CurrentClampSensorType : byte
    {
        THREE_PHASE = 51,
        THREE_SINGLE_PHASE = 49
    }
}
