// Stand-in for the maker's USB-UART connection library (MKVIIIConnection):
// the one plain MK8 board simulated in memory. It loads its state from SelmetraUsbBoard.txt beside
// the assembly, answers request frames as the MK8 board protocol specifies, and runs the logger.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IMC.ATE.UartConnection;

namespace IMC.ATE.MKVIIIConnection
{
    /// <summary>
    /// The in-memory board behind MKVIIIBoardConnection, with what tests need to steer it.
    /// </summary>
    public static class StandInBoard
    {
        private const string DataFileName = "SelmetraUsbBoard.txt";
        private const int EepromCount = 4;
        private const int EepromSize = 65536;
        private const int MaxLogBytes = 65536;
        private const byte Done = 0;
        private const byte Refused = 1;
        private const byte Unknown = 0xFF;

        private static readonly DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0);
        private static readonly object Sync = new object();

        private static bool loaded;
        private static string description;
        private static string serialNumber;
        private static string version;
        private static ushort[] current;
        private static byte[] radio;
        private static byte[] pt100Gain;
        private static byte[] clamp;
        private static byte[] light;
        private static byte[] ftdi;
        private static byte[][] flash;
        private static List<byte> log;
        private static long readingsTaken;

        /// <summary>
        /// Whether the board is attached: when false, ListDevices is empty, Open fails and Transfer gives null.
        /// </summary>
        public static bool Attached { get; set; } = true;

        /// <summary>
        /// Whether the radio carrier is keyed on.
        /// </summary>
        internal static bool CarrierOn { get; private set; }

        /// <summary>
        /// Reloads the board from its data file (fresh state) and attaches it.
        /// </summary>
        public static void Reset()
        {
            lock (Sync)
            {
                Load();
                Attached = true;
            }
        }

        /// <summary>
        /// The attached board as a USB device, or null when it is detached.
        /// </summary>
        internal static UsbDevice Device()
        {
            lock (Sync)
            {
                if (!Attached)
                {
                    return null;
                }
                EnsureLoaded();
                return new UsbDevice { Description = description, SerialNumber = serialNumber };
            }
        }

        /// <summary>
        /// Handles one request frame and returns the reply frame, or null when the board is detached.
        /// </summary>
        internal static byte[] Transfer(byte[] request)
        {
            lock (Sync)
            {
                if (!Attached)
                {
                    return null;
                }
                EnsureLoaded();
                CatchUpLogger();
                byte code = request[0];
                byte[] args = request.Skip(1).ToArray();
                byte status;
                byte[] data = Handle(code, args, out status);
                var reply = new byte[2 + data.Length];
                reply[0] = code;
                reply[1] = status;
                Array.Copy(data, 0, reply, 2, data.Length);
                return reply;
            }
        }

        private static byte[] Handle(byte code, byte[] args, out byte status)
        {
            var none = new byte[0];
            status = Done;
            switch (code)
            {
                case 0x01:
                    return Encoding.ASCII.GetBytes(version);
                case 0x02:
                    return current.SelectMany(value => new[] { (byte)value, (byte)(value >> 8) }).ToArray();
                case 0x03:
                    return (byte[])radio.Clone();
                case 0x04:
                    if (args.Length != 7)
                    {
                        break;
                    }
                    radio = args.Take(6).ToArray();
                    CarrierOn = args[6] != 0;
                    return none;
                case 0x05:
                    CarrierOn = true;
                    return none;
                case 0x06:
                    CarrierOn = false;
                    return none;
                case 0x10:
                    return ReadFromFlash(args, out status);
                case 0x11:
                    status = WriteToFlash(args);
                    return none;
                case 0x12:
                    return (byte[])ftdi.Clone();
                case 0x13:
                    if (args.Length != 128)
                    {
                        break;
                    }
                    Array.Copy(args, 0, flash[0], 0, 128);
                    return none;
                case 0x20:
                    return (byte[])pt100Gain.Clone();
                case 0x21:
                    if (args.Length != 4)
                    {
                        break;
                    }
                    pt100Gain = args;
                    return none;
                case 0x22:
                    return (byte[])clamp.Clone();
                case 0x23:
                    if (args.Length != 3)
                    {
                        break;
                    }
                    clamp = args;
                    return none;
                case 0x24:
                    return (byte[])light.Clone();
                case 0x25:
                    light = args;
                    return none;
                case 0x30:
                    if (args.Length != 23)
                    {
                        break;
                    }
                    log.Clear();
                    readingsTaken = 0;
                    Array.Copy(args, 0, flash[0], 64, 4);
                    flash[0][68] = args[21];
                    return none;
                case 0x31:
                    return DownloadLoggedData();
                default:
                    status = Unknown;
                    return none;
            }
            status = Refused;
            return none;
        }

        private static byte[] ReadFromFlash(byte[] args, out byte status)
        {
            status = Refused;
            if (args.Length != 5 || args[0] >= EepromCount)
            {
                return new byte[0];
            }
            int pointer = (args[1] << 8) | args[2];
            int length = (args[3] << 8) | args[4];
            if (pointer + length > EepromSize)
            {
                return new byte[0];
            }
            status = Done;
            var data = new byte[length];
            Array.Copy(flash[args[0]], pointer, data, 0, length);
            return data;
        }

        private static byte WriteToFlash(byte[] args)
        {
            if (args.Length < 5 || args[0] >= EepromCount)
            {
                return Refused;
            }
            int pointer = (args[1] << 8) | args[2];
            int length = args.Length - 5;
            if (pointer + length > EepromSize)
            {
                return Refused;
            }
            Array.Copy(args, 5, flash[args[0]], pointer, length);
            return Done;
        }

        private static byte[] DownloadLoggedData()
        {
            int logBytes = log.Count;
            var header = new byte[16];
            header[2] = 4;
            header[3] = (byte)(logBytes % 65536);
            header[4] = (byte)((logBytes % 65536) >> 8);
            header[5] = (byte)(4 + logBytes / 65536);
            BitConverter.GetBytes((uint)readingsTaken).CopyTo(header, 6);
            BitConverter.GetBytes((ushort)readingsTaken).CopyTo(header, 10);
            header[13] = 64;
            return header.Concat(log).ToArray();
        }

        private static void CatchUpLogger()
        {
            uint start = BitConverter.ToUInt32(flash[0], 64);
            if (start == 0)
            {
                return;
            }
            uint interval = BitConverter.ToUInt32(flash[0], 48);
            long now = NowSeconds();
            if (now < start)
            {
                return;
            }
            long due = interval == 0 ? long.MaxValue : (now - start) / interval + 1;
            while (readingsTaken < due && TakeReading())
            {
            }
        }

        private static bool TakeReading()
        {
            if (log.Count + 2 * current.Length > MaxLogBytes)
            {
                return false;
            }
            for (int channel = current.Length - 1; channel >= 0; channel--)
            {
                int value = (current[channel] << 3) & 0xFFFF;
                log.Add((byte)(value >> 8));
                log.Add((byte)value);
            }
            readingsTaken++;
            return true;
        }

        private static long NowSeconds()
        {
            return (long)(DateTime.Now - Epoch).TotalSeconds;
        }

        private static void EnsureLoaded()
        {
            if (!loaded)
            {
                Load();
            }
        }

        private static void Load()
        {
            description = "";
            serialNumber = "";
            version = "";
            current = new ushort[0];
            radio = new byte[6];
            pt100Gain = new byte[4];
            clamp = new byte[3];
            light = new byte[0];
            ftdi = new byte[128];
            flash = new byte[EepromCount][];
            for (int i = 0; i < EepromCount; i++)
            {
                flash[i] = Enumerable.Repeat((byte)0xFF, EepromSize).ToArray();
            }
            log = new List<byte>();
            readingsTaken = 0;
            CarrierOn = false;
            long logged = -1;

            string directory = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string rawLine in File.ReadAllLines(Path.Combine(directory, DataFileName)))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int space = line.IndexOfAny(new[] { ' ', '\t' });
                string key = space < 0 ? line : line.Substring(0, space);
                string value = space < 0 ? "" : line.Substring(space + 1).Trim();
                string[] words = value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                switch (key)
                {
                    case "description":
                        description = value;
                        break;
                    case "serial":
                        serialNumber = value;
                        break;
                    case "version":
                        version = value;
                        break;
                    case "current":
                        current = words.Select(ushort.Parse).ToArray();
                        break;
                    case "radio":
                        radio = ParseHex(value);
                        break;
                    case "pt100gain":
                        pt100Gain = ParseHex(value);
                        break;
                    case "clamp":
                        clamp = ParseHex(value);
                        break;
                    case "light":
                        light = ParseHex(value);
                        break;
                    case "ftdi":
                        ftdi = ParseHex(value);
                        break;
                    case "eeprom":
                        byte[] bytes = ParseHex(words[2]);
                        Array.Copy(bytes, 0, flash[int.Parse(words[0])], int.Parse(words[1]), bytes.Length);
                        break;
                    case "logged":
                        logged = long.Parse(value);
                        break;
                    default:
                        throw new FormatException("Unknown setting in " + DataFileName + ": " + line);
                }
            }

            if (logged >= 0)
            {
                uint interval = BitConverter.ToUInt32(flash[0], 48);
                BitConverter.GetBytes((uint)(NowSeconds() - logged * interval)).CopyTo(flash[0], 64);
                for (long i = 0; i < logged && TakeReading(); i++)
                {
                }
            }
            loaded = true;
        }

        private static byte[] ParseHex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
