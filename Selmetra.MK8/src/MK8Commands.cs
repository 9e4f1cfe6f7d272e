using IMC.ATE.MKVIIIConnection;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Selmetra.MK8
{
    #region Command base

    /// <summary>
    /// Shared base of the device commands: it frames a command, sends it to the board with the
    /// given serial number and checks the reply. A missing board, a refused reply or one shorter
    /// than the data expected gives IsValid = false.
    /// Request frame: byte 0 command code, bytes 1 onward the arguments.
    /// Reply frame: byte 0 the command code echoed, byte 1 status (0 = done), bytes 2 onward the data.
    /// </summary>
    public abstract class MK8Command
    {
        protected const byte GetVersionCode = 0x01;
        protected const byte GetCurrentValueCode = 0x02;
        protected const byte GetFrequencyCode = 0x03;
        protected const byte SetFrequencyCode = 0x04;
        protected const byte TurnOnCarrierCode = 0x05;
        protected const byte TurnOffCarrierCode = 0x06;
        protected const byte ReadFromFlashCode = 0x10;
        protected const byte WriteToFlashCode = 0x11;
        protected const byte ReadFromFtdiUserAreaCode = 0x12;
        protected const byte WritePageCode = 0x13;
        protected const byte GetPT100GainCode = 0x20;
        protected const byte SetPT100GainCode = 0x21;
        protected const byte GetCurrentClampConfigCode = 0x22;
        protected const byte SetCurrentClampConfigCode = 0x23;
        protected const byte GetLightIndicatorSetupCode = 0x24;
        protected const byte SetLightIndicatorSetupCode = 0x25;
        protected const byte StartLoggingCode = 0x30;
        protected const byte DownloadLoggedDataCode = 0x31;

        /// <summary>
        /// Returns the whole reply frame, or null when the board cannot be opened, the reply is
        /// refused, or it holds fewer than dataLength data bytes.
        /// </summary>
        protected static async Task<byte[]> Send(string serialNumber, byte code, byte[] args, int dataLength)
        {
            using (MKVIIIBoardConnection connection = new MKVIIIBoardConnection())
            {
                if (!await connection.Open(serialNumber))
                {
                    return null;
                }

                List<byte> request = new List<byte> { code };
                if (args != null)
                {
                    request.AddRange(args);
                }

                byte[] reply = await connection.Transfer(request.ToArray());
                if (reply == null || reply.Length < 2 + dataLength || reply[0] != code || reply[1] != 0)
                {
                    return null;
                }

                return reply;
            }
        }

        /// <summary>
        /// Sends the command and returns the reply's data bytes.
        /// </summary>
        protected static async Task<MK8Result<byte[]>> Read(string serialNumber, byte code, byte[] args, int dataLength)
        {
            byte[] reply = await Send(serialNumber, code, args, dataLength);
            if (reply == null)
            {
                return new MK8Result<byte[]> { Result = null, IsValid = false };
            }

            return new MK8Result<byte[]> { Result = SelmetraDataHandler.GetSubArray(reply, 2, reply.Length - 2), IsValid = true };
        }

        /// <summary>
        /// Sends a command that answers with no data; Result is true when the board took it.
        /// </summary>
        protected static async Task<MK8Result<bool>> Write(string serialNumber, byte code, byte[] args)
        {
            byte[] reply = await Send(serialNumber, code, args, 0);
            return new MK8Result<bool> { Result = reply != null, IsValid = reply != null };
        }
    }

    #endregion

    #region Device commands

    /// <summary>
    /// Reply data: each channel's current raw value, unsigned 16-bit little-endian, channel 0 first.
    /// </summary>
    public class MK8GetCurrentValue : MK8Command
    {
        public async Task<MK8Result<int[]>> DoTask(string serialNumber)
        {
            MK8Result<byte[]> reply = await Read(serialNumber, GetCurrentValueCode, null, 2);
            if (!reply.IsValid)
            {
                return new MK8Result<int[]> { Result = null, IsValid = false };
            }

            int[] values = new int[reply.Result.Length / 2];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = BitConverter.ToUInt16(reply.Result, i * 2);
            }

            return new MK8Result<int[]> { Result = values, IsValid = true };
        }
    }

    /// <summary>
    /// Reply data: the six radio bytes F0, F1, F2, register selection, code and power, which
    /// Moduledata reads from bytes 2 to 7 of the whole reply frame.
    /// </summary>
    public class MK8GetFrequency : MK8Command
    {
        public async Task<MK8Result<Moduledata>> DoTask(string serialNumber)
        {
            byte[] reply = await Send(serialNumber, GetFrequencyCode, null, 6);
            if (reply == null)
            {
                return new MK8Result<Moduledata> { Result = null, IsValid = false };
            }

            return new MK8Result<Moduledata> { Result = new Moduledata(reply), IsValid = true };
        }
    }

    /// <summary>
    /// The same request as MK8GetFrequency, returning the six radio bytes undecoded.
    /// </summary>
    public class MK8GetFrequencyRaw : MK8Command
    {
        public async Task<MK8Result<byte[]>> DoTask(string serialNumber)
        {
            return await Read(serialNumber, GetFrequencyCode, null, 6);
        }
    }

    /// <summary>
    /// Takes the seven bytes made by SelmetraDataHandler.CalculateNewRadioData or
    /// CreateNewResetRadioData.
    /// </summary>
    public class MK8SetFrequency : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] radioData)
        {
            return await Write(serialNumber, SetFrequencyCode, radioData);
        }
    }

    /// <summary>
    /// Reply data: the firmware version as ASCII text.
    /// </summary>
    public class MK8GetVersion : MK8Command
    {
        public async Task<MK8Result<string>> DoTask(string serialNumber)
        {
            MK8Result<byte[]> reply = await Read(serialNumber, GetVersionCode, null, 1);
            if (!reply.IsValid)
            {
                return new MK8Result<string> { Result = null, IsValid = false };
            }

            return new MK8Result<string> { Result = Encoding.ASCII.GetString(reply.Result), IsValid = true };
        }
    }

    /// <summary>
    /// Args: EEPROM, pointer MSB, pointer LSB, length MSB, length LSB, the length in bytes. The
    /// reply must hold that many bytes.
    /// </summary>
    public class MK8ReadFromFlash : MK8Command
    {
        public async Task<MK8Result<byte[]>> DoTask(string serialNumber, byte[] args)
        {
            return await Read(serialNumber, ReadFromFlashCode, args, (args[3] << 8) + args[4]);
        }
    }

    /// <summary>
    /// Args: EEPROM, pointer MSB, pointer LSB, length MSB, length LSB, the length in 128-byte
    /// pages, then the data. The data is sent one page at a time, so progress is reported in
    /// percent after each page.
    /// </summary>
    public class MK8WriteToFlash : MK8Command
    {
        private const int PageSize = 128;

        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args, IProgress<int> progress = null)
        {
            int pointer = (args[1] << 8) + args[2];
            int dataLength = args.Length - 5;

            for (int written = 0; written < dataLength; written += PageSize)
            {
                int pagePointer = pointer + written;
                List<byte> pageArgs = new List<byte> { args[0], (byte)(pagePointer >> 8), (byte)pagePointer, 0, 1 };
                pageArgs.AddRange(SelmetraDataHandler.GetSubArray(args, 5 + written, Math.Min(PageSize, dataLength - written)));

                MK8Result<bool> result = await Write(serialNumber, WriteToFlashCode, pageArgs.ToArray());
                if (!result.IsValid)
                {
                    return new MK8Result<bool> { Result = false, IsValid = false };
                }

                progress?.Report(Math.Min(100, (written + PageSize) * 100 / dataLength));
            }

            return new MK8Result<bool> { Result = true, IsValid = true };
        }
    }

    /// <summary>
    /// Reply data: the 128-byte FTDI user area, read by SystemConfigurationRecords.
    /// </summary>
    public class MK8ReadFromFtdiUserArea : MK8Command
    {
        public async Task<MK8Result<byte[]>> DoTask(string serialNumber)
        {
            return await Read(serialNumber, ReadFromFtdiUserAreaCode, null, 128);
        }
    }

    /// <summary>
    /// Args: the 128-byte settings page built by SyncData.Serialize, which the device keeps at
    /// EEPROM 0, pointer 0.
    /// </summary>
    public class MK8WritePage : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, WritePageCode, args);
        }
    }

    public class MK8GetPT100Gain : MK8Command
    {
        public async Task<MK8Result<PT100Gain>> DoTask(string serialNumber)
        {
            MK8Result<byte[]> reply = await Read(serialNumber, GetPT100GainCode, null, 4);
            if (!reply.IsValid)
            {
                return new MK8Result<PT100Gain> { Result = null, IsValid = false };
            }

            PT100Gain pt100Gain = new PT100Gain();
            pt100Gain.Deserialize(reply.Result);
            return new MK8Result<PT100Gain> { Result = pt100Gain, IsValid = true };
        }
    }

    public class MK8SetPT100Gain : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, SetPT100GainCode, args);
        }
    }

    public class MK8TurnOnCarrier : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, TurnOnCarrierCode, args);
        }
    }

    public class MK8TurnOffCarrier : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, TurnOffCarrierCode, args);
        }
    }

    /// <summary>
    /// Reply data: the three bytes read by CurrentClampConfiguration.
    /// </summary>
    public class MK8GetCurrentClampConfig : MK8Command
    {
        public async Task<MK8Result<byte[]>> DoTask(string serialNumber)
        {
            return await Read(serialNumber, GetCurrentClampConfigCode, null, 3);
        }
    }

    public class MK8SetCurrentClampConfig : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, SetCurrentClampConfigCode, args);
        }
    }

    /// <summary>
    /// Reply data: the light indicator setup bytes as the device holds them.
    /// </summary>
    public class MK8GetLightIndicatorSetup : MK8Command
    {
        public async Task<MK8Result<byte[]>> DoTask(string serialNumber)
        {
            return await Read(serialNumber, GetLightIndicatorSetupCode, null, 1);
        }
    }

    public class MK8SetLightIndicatorSetup : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, SetLightIndicatorSetupCode, args);
        }
    }

    /// <summary>
    /// Args: the 23 bytes built by SelmetraData.StartLogging.
    /// </summary>
    public class MK8StartLogging : MK8Command
    {
        public async Task<MK8Result<bool>> DoTask(string serialNumber, byte[] args)
        {
            return await Write(serialNumber, StartLoggingCode, args);
        }
    }

    /// <summary>
    /// Reply data: the 16-byte header that DownloadedLogger.Deserialize reads, then the logged
    /// data.
    /// </summary>
    public class MK8DownloadLoggedData : MK8Command
    {
        public async Task<MK8Result<DownloadedLogger>> DoTask(string serialNumber)
        {
            MK8Result<byte[]> reply = await Read(serialNumber, DownloadLoggedDataCode, null, 16);
            if (!reply.IsValid)
            {
                return new MK8Result<DownloadedLogger> { Result = null, IsValid = false };
            }

            DownloadedLogger downloadedLogger = new DownloadedLogger();
            downloadedLogger.Deserialize(reply.Result);
            return new MK8Result<DownloadedLogger> { Result = downloadedLogger, IsValid = true };
        }
    }

    #endregion
}
