using System.Collections.Generic;

namespace Selmetra.MK8
{
    /// <summary>
    /// MK8 Class
    /// </summary>
    public class MK8Results 
    {

        /// <summary>
        /// Primitive types available to write/read.
        /// </summary>
        public string stringResult { get; set; }
        public int intResult { get; set; }
        public bool boolResult { get; set; }
        public float floatResult { get; set; }
        /// <summary>
        /// The list and array results have no initializer, so they stay null until a caller assigns
        /// them.
        /// </summary>
        public byte[] byteArrayResult { get; set; }
        public List<string> stringListResult { get; set; }
    }
}
