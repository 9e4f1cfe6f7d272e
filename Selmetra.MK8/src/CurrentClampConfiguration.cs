using System.Collections.Generic;

namespace Selmetra.MK8
{
    /// <summary>
    /// Current clamp setup as the device holds it, one byte for each of its fixed device codes.
    /// </summary>
    public class CurrentClampConfiguration
    {
        public CurrentClampSensorType SensorType { get; set; }
        public CurrentClampOperationMode OperationMode { get; set; }
        public CurrentClampEvents Events { get; set; }

        /// <summary>
        /// Layout: byte 0 SensorType, byte 1 OperationMode, byte 2 Events.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            SensorType = (CurrentClampSensorType)data[0];
            OperationMode = (CurrentClampOperationMode)data[1];
            Events = (CurrentClampEvents)data[2];
        }

        public List<byte> Serialize(CurrentClampConfiguration config)
        {
            return new List<byte> { (byte)config.SensorType, (byte)config.OperationMode, (byte)config.Events };
        }
    }
}
