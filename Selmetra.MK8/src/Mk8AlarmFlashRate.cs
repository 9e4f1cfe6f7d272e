/*
 * Alarm flash rate settings numbered 0 to 3; NONE is 0 and so also the default.
 */
namespace Selmetra.MK8
{
    public enum Mk8AlarmFlashRate
    {
        NONE = 0,
        TWO_HZ = 1,
        ONE_HZ = 2,
        HALF_HZ = 3
    }
}
