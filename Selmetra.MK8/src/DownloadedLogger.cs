/*
 * Splits a downloaded logger dump into its 16-byte header and the raw point bytes, and puts the
 * point bytes in order when the log has wrapped.
 */
using System.Collections.Generic;
using static System.Linq.Enumerable;

namespace Selmetra.MK8
{
    public class DownloadedLogger
    {
        public ushort DataStartPointer { get; set; }
        public byte DataStartEeprom { get; set; }
        public ushort WriteIndexPointer { get; set; }
        public byte WriteIndexEeprom { get; set; }
        public uint LoggedPointCount { get; set; }
        public ushort ExpectedNumberOfBlocks { get; set; }
        public bool HasWrapped { get; set; }
        public byte EepromSize { get; set; }
        public List<byte> LoggedPointsRaw { get; set; }

        public void Deserialize(byte[] data)
        {
            DataStartPointer = (ushort)((data[1] << 8) + data[0]);
            DataStartEeprom = data[2];
            WriteIndexPointer = (ushort)((data[4] << 8) + data[3]);
            WriteIndexEeprom = data[5];
            // Header fields are little-endian; the point count takes bytes 6-9, low byte first.
            LoggedPointCount = (uint)(data[9] << 24) + ((uint)data[8] << 16) + ((uint)data[7] << 8) + data[6];
            ExpectedNumberOfBlocks = (ushort)((data[11] << 8) + data[10]);
            HasWrapped = data[12] == 1;
            EepromSize = data[13];
            // Both the start and the write position become byte offsets as EepromSize × eeprom
            // number × 1024 + pointer. With EepromSize 64, write eeprom 1 and pointer 100 the
            // write offset is 65636, and with a start of 512 the log holds 65124 bytes.
            int arraySize = (EepromSize * DataStartEeprom * 1024) + DataStartPointer;
            int size = (EepromSize * WriteIndexEeprom * 1024) + WriteIndexPointer - arraySize;

            byte[] dataArray = SelmetraDataHandler.GetSubArray(data, 16, data.Length - 16);
            LoggedPointsRaw = new List<byte>();
            if (!HasWrapped)
            {
                LoggedPointsRaw.AddRange(SelmetraDataHandler.GetSubArray(dataArray, 0, size));
            }
            else
            {
                if (size != 0)
                {
                    LoggedPointsRaw.AddRange(SelmetraDataHandler.GetSubArray(dataArray, size, dataArray.Length - size));                //Buffer has wrapped, the older part after the write index comes first
                    LoggedPointsRaw.AddRange(SelmetraDataHandler.GetSubArray(dataArray, 0, size));
                }
                else
                    LoggedPointsRaw.AddRange(dataArray);
            }
        }
    }
}
