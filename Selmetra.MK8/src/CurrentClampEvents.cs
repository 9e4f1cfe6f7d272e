/*
 * Byte-sized codes marking a current clamp as ENABLED or DISABLED; 0 has no member.
 */
namespace Selmetra.MK8
{
    public enum CurrentClampEvents : byte
    {
        ENABLED = 84,
        DISABLED = 70
    }
}
