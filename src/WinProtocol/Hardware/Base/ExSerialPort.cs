using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace WinProtocol.Hardware.Base
{
    /// <summary>
    /// A SerialPort that raises DataReceived from its own background reader, since Mono's
    /// SerialPort never raises it, and that keeps DiscardNull itself, since Mono's throws when it
    /// is set. Both work the same on every runtime, so nothing is raised twice.
    /// </summary>
    public class ExSerialPort : SerialPort
    {
        public ExSerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        public new event SerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// When set, ReadExisting drops NUL characters.
        /// </summary>
        public new bool DiscardNull { get; set; }

        public new void Open()
        {
            base.Open();
            Thread reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        public new string ReadExisting()
        {
            string data = base.ReadExisting();
            return DiscardNull ? data.Replace("\0", "") : data;
        }

        /// <summary>
        /// Raises DataReceived whenever data waits, until the port closes.
        /// </summary>
        private void ReadLoop()
        {
            // SerialDataReceivedEventArgs has no public constructor.
            SerialDataReceivedEventArgs args = (SerialDataReceivedEventArgs)Activator.CreateInstance(
                typeof(SerialDataReceivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { SerialData.Chars }, null);
            try
            {
                while (IsOpen)
                {
                    SerialDataReceivedEventHandler handler = DataReceived;
                    if (handler != null && BytesToRead > 0)
                    {
                        handler(this, args);
                    }
                    Thread.Sleep(10);
                }
            }
            catch (Exception)
            {
                // The port was closed under the reader.
            }
        }
    }
}
