/*
 * Compatibility codes running from 1 to 54 with gaps at 6 and 17. No member has the value 0, so
 * default(Rlog8CompatibilityCodes) is an unnamed value and Enum.IsDefined returns false for it.
 * Every name ending in _LEGACY has a code below 8.
 */
namespace Selmetra.MK8
{
    public enum Rlog8CompatibilityCodes
    {
        TONLY_LEGACY = 1,
        RHTV_LEGACY = 2,
        T2THERM_LEGACY = 3,
        LIN_LEGACY = 4,
        LUV_LEGACY = 5,
        RHTOLD_LEGACY = 7,
        /// <summary>
        /// From 8 upward no name has the _LEGACY suffix, and the codes rise by one except for the
        /// gap at 17.
        /// </summary>
        RHPT100 = 8,
        PT100PT100 = 9,
        PT100 = 10,
        RHTHERM = 11,
        THERM = 12,
        DIGDIG = 13,
        LIN = 14,
        LINLIN = 15,
        TCOUPLETCOUPLE = 16,
        THERMTHERM = 18,
        AMU4Mk1 = 19,
        PT100THERM = 20,
        RHTLUXunit = 21,
        DPRESS = 22,
        PTCOUPLERH = 23,
        MIXRATIO = 24,
        RHTLUXLEVEL = 25,
        RM40LOGGER = 26,
        LUXUV = 27,
        LINMIX = 28,
        ATCCAL = 29,
        PTCOUPLEPTCOUPLE = 30,
        PTCOUPLE = 31,
        STATSTATSTATSTAT = 32,
        PULSECOUNTER = 33,
        THERMMKT = 34,
        PKTCOUPLE = 35,
        PKTCOUPLEPKTCOUPLE = 36,
        THERMRHTHERM = 37,
        REFR = 38,
        AMPAMPAMP = 39,
        UTILITYCOUNT = 40,
        PT100LINEAR = 41,
        WOODWATCH = 42,
        RHTHERMLUX = 43,
        RHTHERMDIGITAL = 44,
        RHTHERMCO2 = 45,
        RHTHERMCONTROL = 46,
        RHSENSIRONTHERM = 47,
        RHSENSIRONTHERMCTRL = 48,
        LINLINLIN = 49,
        THERMDIGITAL = 50,
        ZERO2 = 51,
        LINLINTANK = 52,
        PT1000 = 53,
        PT100Digital = 54
    }
}
