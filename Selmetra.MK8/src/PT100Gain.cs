using System;

namespace Selmetra.MK8
{
    /// <summary>
    /// The gain of the PT100 input amplifier, held by the device as a 4-byte little-endian float.
    /// </summary>
    public class PT100Gain
    {
        public float Gain { get; set; }

        /// <summary>
        /// Layout: bytes 0-3 Gain (float, little-endian).
        /// </summary>
        public void Deserialize(byte[] data)
        {
            Gain = BitConverter.ToSingle(data, 0);
        }

        public byte[] Serialize(PT100Gain data)
        {
            return BitConverter.GetBytes(data.Gain);
        }
    }
}
