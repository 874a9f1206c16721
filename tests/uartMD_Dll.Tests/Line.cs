using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using uartMD_Dll;
using Xunit;

// The tests on serial ports share /dev/ttyUSB90 and /dev/ttyUSB91.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace uartMD_Dll.Tests
{
    /// <summary>
    /// A ModbusRTU_Lib on one port, 9600 8 bits, with what its two events reported.
    /// </summary>
    sealed class Line : IDisposable
    {
        public readonly ModbusRTU_Lib Lib;
        readonly List<KeyValuePair<string, byte[]>> events = new List<KeyValuePair<string, byte[]>>();

        public Line(string port, string parity = "None", string stopBits = "1", bool rawEvents = true)
        {
            Lib = new ModbusRTU_Lib(port, 9600, 8, parity, stopBits, 2);
            if (rawEvents)
                Lib.ModbusRTU_EventCallback += Add;
            Lib.ModbusRTU_DecodeCallback += Add;
        }

        void Add(string result, byte[] msg)
        {
            lock (events)
            {
                events.Add(new KeyValuePair<string, byte[]>(result, msg));
                Monitor.PulseAll(events);
            }
        }

        public List<KeyValuePair<string, byte[]>> Events
        {
            get { lock (events) return events.ToList(); }
        }

        public void Clear()
        {
            lock (events) events.Clear();
        }

        /// <summary>
        /// Waits a few seconds at most for a report of this result code, with these bytes when given.
        /// </summary>
        public void WaitFor(string result, params byte[] msg)
        {
            DateTime deadline = DateTime.Now.AddSeconds(5);
            lock (events)
            {
                while (!events.Any(e => e.Key == result && (msg.Length == 0 || e.Value != null && e.Value.SequenceEqual(msg))))
                {
                    TimeSpan left = deadline - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                        Assert.Fail("no " + result + " " + string.Join(",", msg) + " among: " +
                            string.Join(" ", events.Select(e => e.Key + "[" + (e.Value == null ? "" : string.Join(",", e.Value)) + "]")));
                    Monitor.Wait(events, left);
                }
            }
        }

        /// <summary>
        /// Waits for the reply to a write to holding register 99 of slave 1, which no test reads: no
        /// earlier reply is left on the line after it.
        /// </summary>
        public void Settle()
        {
            Clear();
            Lib.sendModbusMsg(1, 0x06, 99, 1, new byte[] { 0, 0 }, 1);
            WaitFor("D06", 0x01, 0x06, 0x00, 0x63, 0x00, 0x00, 0x79, 0xD4);
        }

        /// <summary>
        /// Once the line is settled, nothing may be reported for about 15 scan ticks.
        /// </summary>
        public void AssertQuiet()
        {
            Settle();
            Clear();
            Thread.Sleep(300);
            Assert.Empty(Events);
        }

        public void Dispose()
        {
            Lib.stopModbusWork();
            Lib.closeUartOfModbus();
        }

        /// <summary>
        /// The device's end of /dev/ttyUSB91, emptied of what earlier tests left on it.
        /// </summary>
        public static SerialPort OpenFarEnd()
        {
            SerialPort device = new SerialPort(Environment.GetEnvironmentVariable("SERIAL_FAR_END"), 9600);
            device.ReadTimeout = 5000;
            device.Open();
            device.DiscardInBuffer();
            return device;
        }

        public static byte[] ReadFrame(SerialPort device, int len)
        {
            byte[] frame = new byte[len];
            for (int n = 0; n < len; )
                n += device.Read(frame, n, len - n);
            return frame;
        }
    }
}
