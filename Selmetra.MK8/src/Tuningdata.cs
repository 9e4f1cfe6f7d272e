/*
 * Holds one radio tuning record and a fixed table of known records, which is used to identify a
 * module's frequency. FrequencyDivisor packs F0, F1 and F2 into one number. GetClosestFrequency
 * matches that number and the Code against a Moduledata's TuningNumber and Code, and returns the
 * table row it finds. ToString shows TargetFrequency in megahertz.
 */
using System.Collections.Generic;
using System.Linq;

namespace Selmetra.MK8
{
    public class Tuningdata
    {
        /// <summary>
        /// Radio Frequency at the time of calibration (up to version 5.x.x)
        /// </summary>
        public int RadioFrequencyId { get; set; }
        /// <summary>
        /// Code specified by the module (up to version 5.x.x)
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// Target frequency in Hertz
        /// </summary>
        public int TargetFrequency { get; set; }
        /// <summary>
        /// The low byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F0 { get; set; }
        /// <summary>
        /// The medium byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F1 { get; set; }
        /// <summary>
        /// The high byte (or part of) of the three bytes used to tune the device radio frequency
        /// </summary>
        public int F2 { get; set; }
        /// <summary>
        /// Radio chip (V1/V2/V3 register selection). Determines Power bitfield location and FPA Curve used.
        /// Values 108/110/111/112/114 are for V1, while 107 is V2 and 113/115/116 are V3
        /// </summary>
        public int RegisterSelection { get; set; }
        /// <summary>
        /// Option selected for module (board amp table)
        /// </summary>
        public int TableSelection { get; set; }
        /// <summary>
        /// MOSFET Power setting. Determines amount of power used in transmit
        /// </summary>
        public int Power { get; set; }
        /// <summary>
        /// Determines if RF chip is using an extended resolution PLL algorithm instead of the standard 20bit
        /// </summary>
        public bool ExtendedFrequency { get; set; }
        /// <summary>
        /// Builds a new list of 44 rows on every read and sorts it by ascending TargetFrequency, so
        /// each caller gets its own copy and each lookup pays for the build and the sort. Rows set
        /// only RadioFrequencyId, Code, TargetFrequency, F0-F2 and ExtendedFrequency;
        /// RegisterSelection, TableSelection and Power stay 0.
        /// </summary>
        public List<Tuningdata> TuningDataTable
        {
            get => (new List<Tuningdata>
            {
                new Tuningdata{RadioFrequencyId=2, Code=5, TargetFrequency=433920000, F0=225, F1=122, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=3, Code=7, TargetFrequency=434075000, F0=205, F1=132, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=4, Code=8, TargetFrequency=434600000, F0=102, F1=166, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=6, Code=10, TargetFrequency=434125000, F0=0, F1=136, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=8, Code=15, TargetFrequency=434275000, F0=153, F1=145, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=10, Code=16, TargetFrequency=434325000, F0=205, F1=148, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=11, Code=17, TargetFrequency=434700000, F0=205, F1=172, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=12, Code=19, TargetFrequency=434425000, F0=50, F1=155, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=14, Code=18, TargetFrequency=434175000, F0=51, F1=139, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=16, Code=20, TargetFrequency=434475000, F0=102, F1=158, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=19, Code=21, TargetFrequency=433875000, F0=255, F1=119, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=20, Code=22, TargetFrequency=433925000, F0=50, F1=123, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=21, Code=23, TargetFrequency=433975000, F0=102, F1=126, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=22, Code=24, TargetFrequency=434025000, F0=153, F1=129, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=23, Code=25, TargetFrequency=434225000, F0=102, F1=142, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=24, Code=26, TargetFrequency=434375000, F0=255, F1=151, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=26, Code=28, TargetFrequency=434525000, F0=153, F1=161, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=27, Code=29, TargetFrequency=434575000, F0=204, F1=164, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=28, Code=30, TargetFrequency=434625000, F0=255, F1=167, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=29, Code=31, TargetFrequency=433900000, F0=153, F1=121, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=30, Code=32, TargetFrequency=433950000, F0=204, F1=124, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=31, Code=33, TargetFrequency=434000000, F0=255, F1=127, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=32, Code=34, TargetFrequency=434050000, F0=50, F1=131, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=33, Code=35, TargetFrequency=434100000, F0=102, F1=134, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=34, Code=36, TargetFrequency=434150000, F0=153, F1=137, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=35, Code=37, TargetFrequency=434200000, F0=204, F1=140, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=36, Code=38, TargetFrequency=434250000, F0=255, F1=143, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=37, Code=39, TargetFrequency=434300000, F0=50, F1=147, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=38, Code=40, TargetFrequency=434350000, F0=102, F1=150, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=39, Code=41, TargetFrequency=434400000, F0=153, F1=153, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=40, Code=42, TargetFrequency=434450000, F0=204, F1=156, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=41, Code=43, TargetFrequency=434500000, F0=255, F1=159, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=42, Code=44, TargetFrequency=434550000, F0=50, F1=163, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=18, Code=99, TargetFrequency=433050000, F0=51, F1=67, F2=108, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=5, Code=11, TargetFrequency=458650000, F0=153, F1=169, F2=114, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=1, Code=9, TargetFrequency=429275000, F0=153, F1=81, F2=107, ExtendedFrequency=true},
                new Tuningdata{RadioFrequencyId=7, Code=14, TargetFrequency=458920000, F0=225, F1=186, F2=114, ExtendedFrequency=true},
                new Tuningdata{RadioFrequencyId=9, Code=13, TargetFrequency=457800000, F0=51, F1=115, F2=114, ExtendedFrequency=true},
                new Tuningdata{RadioFrequencyId=13, Code=12, TargetFrequency=457600000, F0=102, F1=102, F2=114, ExtendedFrequency=true},
                new Tuningdata{RadioFrequencyId=43, Code=60, TargetFrequency=447875000, F0=0, F1=248, F2=111, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=44, Code=61, TargetFrequency=447900000, F0=153, F1=249, F2=111, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=45, Code=62, TargetFrequency=447925000, F0=51, F1=251, F2=111, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=46, Code=63, TargetFrequency=447950000, F0=205, F1=252, F2=111, ExtendedFrequency=false},
                new Tuningdata{RadioFrequencyId=47, Code=64, TargetFrequency=447975000, F0=102, F1=254, F2=111, ExtendedFrequency=false}
            }).OrderBy(m=>m.TargetFrequency).ToList();
        }

        /// <summary>
        /// Packs the three bytes low first, as F0 + F1×256 + F2×65536; the Code 5 row gives 225 +
        /// 31232 + 7077888 = 7109345.
        /// </summary>
        public long FrequencyDivisor => (long)(F0) + (F1 << 8) + (F2 << 16);

        /// <summary>
        /// Finds a row whose Code equals the module's Code and whose divisor lies strictly within
        /// 200 of the module's TuningNumber. With Code 5, any TuningNumber from 7109146 to 7109544
        /// matches the 7109345 row. Neighbouring rows can be closer than 200: the Code 22 row gives
        /// 7109426, only 81 away, so the Code check is what tells them apart. Codes are distinct,
        /// so at most one row matches, and null is returned when none does.
        /// </summary>
        public Tuningdata GetClosestFrequency(Moduledata moduleData) => TuningDataTable.Where(w => moduleData.TuningNumber > w.FrequencyDivisor - 200 && moduleData.TuningNumber < w.FrequencyDivisor + 200 && moduleData.Code == w.Code).FirstOrDefault();

        public override string ToString()
        {
            // Divides by a float, so 433920000 shows as 433.92 MHz; the decimal separator follows
            // the current culture.
            return (TargetFrequency / 1000000f).ToString() + " MHz";
        }
    }
}
