/*
 * Maps frequency names to numeric codes whose order does not follow the numbers in the names:
 * FREQ_433920 is 2 while FREQ_433050 is 18. Because of this, sorting by value or adding to a value
 * never reaches a neighbouring frequency, and a lookup from name to code has to go through the
 * members. FREQ_UNKNOWN is 0, so it is what default(Frequencies) gives.
 */
namespace Selmetra.MK8
{
    public enum Frequencies
    {
        FREQ_UNKNOWN = 0,
        FREQ_429275 = 1,
        FREQ_433050 = 18,
        FREQ_433875 = 19,
        FREQ_433900 = 29,
        FREQ_433920 = 2,
        FREQ_433925 = 20,
        FREQ_433950 = 30,
        FREQ_433975 = 21,
        FREQ_434000 = 31,
        FREQ_434025 = 22,
        FREQ_434050 = 32,
        FREQ_434075 = 3,
        FREQ_434100 = 33,
        FREQ_434125 = 6,
        FREQ_434150 = 34,
        FREQ_434175 = 14,
        FREQ_434200 = 35,
        FREQ_434225 = 23,
        FREQ_434250 = 36,
        FREQ_434275 = 8,
        FREQ_434300 = 37,
        FREQ_434325 = 10,
        FREQ_434350 = 38,
        FREQ_434375 = 24,
        FREQ_434400 = 39,
        FREQ_434425 = 12,
        FREQ_434450 = 40,
        FREQ_434475 = 16,
        FREQ_434500 = 41,
        FREQ_434525 = 26,
        FREQ_434550 = 42,
        FREQ_434575 = 27,
        FREQ_434600 = 4,
        FREQ_434625 = 28,
        FREQ_434700 = 11,
        FREQ_447875 = 43,
        FREQ_447900 = 44,
        FREQ_447925 = 45,
        FREQ_447950 = 46,
        FREQ_447975 = 47,
        FREQ_457600 = 13,
        FREQ_457800 = 9,
        FREQ_458650 = 5,
        FREQ_458920 = 7
    }
}
