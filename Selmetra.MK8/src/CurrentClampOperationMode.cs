/*
 * Byte-sized codes choosing the AVARAGE or INSTANTANEOUS mode of a current clamp; 0 has no member.
 */
namespace Selmetra.MK8
{
    public enum CurrentClampOperationMode : byte
    {
        AVARAGE = 65,
        INSTANTANEOUS = 73
    }
}
