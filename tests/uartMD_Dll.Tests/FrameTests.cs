/*
 * Checks the exact bytes the library puts on the line and how it classes the replies it gets, by
 * playing the slave itself on the far end of the serial pair. One test reads the request frames of
 * the scan and of manual writes. The other writes hand-made replies after one manual read and
 * waits for the result code each reply yields.
 */
using System.IO.Ports;
using System.Threading;
using uartMD_Dll;
using Xunit;

namespace uartMD_Dll.Tests
{
    /// <summary>
    /// The test plays the device on the far end of /dev/ttyUSB91.
    /// </summary>
    public class FrameTests
    {
        const string Port = "/dev/ttyUSB91";

        [Fact]
        public void FramesOnTheLine()
        {
            using (SerialPort device = Line.OpenFarEnd())
            using (Line line = new Line(Port))
            {
                line.Lib.openUartOfModbus();
                // Only the tables whose lengths are above 0 are read, one slave after the other.
                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(1, 8, 0, 0, 0));
                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(2, 0, 0, 0, 1));
                line.Lib.startModbusWork();
                // The second argument of DeviceMdEnty sets the coil count and the fifth the
                // holding register count: slave 1 gets a read of 8 coils from 0, and slave 2 a
                // read of 1 register. The third frame shows the scan wrapping back to slave 1, and
                // the last two bytes are the CRC, low byte first.
                Assert.Equal(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0x08, 0x3D, 0xCC }, Line.ReadFrame(device, 8));
                Assert.Equal(new byte[] { 0x02, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x39 }, Line.ReadFrame(device, 8));
                Assert.Equal(new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00, 0x08, 0x3D, 0xCC }, Line.ReadFrame(device, 8));
                line.Lib.stopModbusWork();
                device.DiscardInBuffer();

                line.Lib.sendModbusMsg(1, 0x06, 0, 1, new byte[] { 0x12, 0x34 }, 1);
                // For function 0x06 the quantity argument does not reach the line; the two data
                // bytes stand in the value field after the register address.
                Assert.Equal(new byte[] { 0x01, 0x06, 0x00, 0x00, 0x12, 0x34, 0x84, 0xBD }, Line.ReadFrame(device, 8));
                line.Lib.sendModbusMsg(1, 0x0F, 10, 4, new byte[] { 0x05 }, 1);
                // 0x0F carries start 10, quantity 4, a byte count of 1 and the data byte 0x05,
                // which turns on the first and third of those coils.
                Assert.Equal(new byte[] { 0x01, 0x0F, 0x00, 0x0A, 0x00, 0x04, 0x01, 0x05, 0x66, 0x94 }, Line.ReadFrame(device, 10));
                line.Lib.sendModbusMsg(1, 0x10, 5, 2, new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }, 2);
                Assert.Equal(new byte[] { 0x01, 0x10, 0x00, 0x05, 0x00, 0x02, 0x04, 0x0A, 0x0B, 0x0C, 0x0D, 0x85, 0x4F },
                    Line.ReadFrame(device, 13));
            }
        }

        [Fact]
        public void RepliesDecoded()
        {
            using (SerialPort device = Line.OpenFarEnd())
            using (Line line = new Line(Port))
            {
                line.Lib.openUartOfModbus();
                // A manual read of slave 1: replies are matched against its address.
                line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0);

                // D03 is a good reply, D00 a good CRC with the unknown function 0x42, AE0 the
                // wrong slave address, PE0 an exception reply with 0x83, and CE0 the D03 reply
                // with its two CRC bytes swapped.
                Reply(line, device, "D03", 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B);
                line.WaitFor("M00", 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B);
                Reply(line, device, "D00", 0x01, 0x42, 0x02, 0x00, 0x2A, 0x2D, 0xA7);
                Reply(line, device, "AE0", 0x02, 0x03, 0x02, 0x00, 0x2A, 0x7D, 0x9B);
                Reply(line, device, "PE0", 0x01, 0x83, 0x02, 0xC0, 0xF1);
                Reply(line, device, "CE0", 0x01, 0x03, 0x02, 0x00, 0x2A, 0x9B, 0x39);

                // A reply that arrives in two pieces is decoded whole.
                line.Clear();
                byte[] split = { 0x01, 0x03, 0x02, 0x00, 0x2A, 0x39, 0x9B };
                device.Write(split, 0, 3);
                Thread.Sleep(100);
                device.Write(split, 3, 4);
                line.WaitFor("D03", split);
                Assert.DoesNotContain(line.Events, e => e.Key == "CE0" || e.Key == "AE0");
            }
        }

        static void Reply(Line line, SerialPort device, string result, params byte[] reply)
        {
            device.Write(reply, 0, reply.Length);
            line.WaitFor(result, reply);
        }
    }
}
