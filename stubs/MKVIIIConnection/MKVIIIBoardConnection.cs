// Stand-in for the maker's USB-UART connection library (MKVIIIConnection):
// the connection class, which lists, opens and talks to the one board simulated by StandInBoard.

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IMC.ATE.UartConnection;

namespace IMC.ATE.MKVIIIConnection
{
    /// <summary>
    /// A connection to an MK8 board over USB, here to the in-memory StandInBoard.
    /// </summary>
    public class MKVIIIBoardConnection : IDisposable
    {
        private bool isOpen;

        /// <summary>
        /// Creates a connection that is not yet open.
        /// </summary>
        public MKVIIIBoardConnection()
        {
        }

        /// <summary>
        /// Lists the attached boards; empty when no board is attached.
        /// </summary>
        public Task<IEnumerable<UsbDevice>> ListDevices()
        {
            var devices = new List<UsbDevice>();
            UsbDevice device = StandInBoard.Device();
            if (device != null)
            {
                devices.Add(device);
            }
            return Task.FromResult<IEnumerable<UsbDevice>>(devices);
        }

        /// <summary>
        /// Opens the attached board with the given USB serial number; false when there is none.
        /// </summary>
        public Task<bool> Open(string serialNumber)
        {
            UsbDevice device = StandInBoard.Device();
            isOpen = device != null && device.SerialNumber == serialNumber;
            return Task.FromResult(isOpen);
        }

        /// <summary>
        /// Sends one request frame and returns the reply frame; null when not open or the board is detached.
        /// </summary>
        public Task<byte[]> Transfer(byte[] request)
        {
            if (request == null || request.Length == 0)
            {
                throw new ArgumentException("A request frame holds at least the command code.", nameof(request));
            }
            byte[] reply = isOpen ? StandInBoard.Transfer(request) : null;
            return Task.FromResult(reply);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            isOpen = false;
        }
    }
}
