/*
 * Holds one downloaded log point: its time and up to three values with their raw readings, each of
 * which may be null.
 */
using static System.Linq.Enumerable;

namespace Selmetra.MK8
{
    public class DownloadedLoggerPoint
    {
        public System.DateTime DateTime { get; set; }

        public double? Data1 { get; set; }

        public double? Data2 { get; set; }

        public double? Data3 { get; set; }

        public uint? Raw1 { get; set; }

        public uint? Raw2 { get; set; }

        public uint? Raw3 { get; set; }
    }
}
