/*
 * Runs the library's open, scan and write jobs against simulated slaves on a real serial port and
 * checks the reports that come back through the Line wrapper. The expected replies carry the fixed
 * table contents of the slaves, so any changed value shows up as a timeout in WaitFor. The tests
 * run one at a time because they share the port.
 */
using System.Linq;
using uartMD_Dll;
using Xunit;

namespace uartMD_Dll.Tests
{
    /// <summary>
    /// The jobs of ModbusRTU_Lib against the slaves of stubs/modbus_slave.py on /dev/ttyUSB90.
    /// </summary>
    public class ModbusRTU_LibTests
    {
        const string Port = "/dev/ttyUSB90";

        [Fact]
        public void OpenAndClose()
        {
            using (Line line = new Line(Port))
            {
                Assert.True(line.Lib.openUartOfModbus());
                line.WaitFor("Y00");
                Assert.True(line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0));
                // Holding register 0 of slave 1 reads 0x0064, which is 100; the last two bytes are
                // the CRC of the reply.
                line.WaitFor("D03", 0x01, 0x03, 0x02, 0x00, 0x64, 0xB9, 0xAF);
                line.Lib.closeUartOfModbus();
                // Once the port is closed, a send is refused with a false return.
                Assert.False(line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0));
            }
            // With no handler on ModbusRTU_EventCallback, opening, sending and receiving still work.
            using (Line line = new Line(Port, rawEvents: false))
            {
                Assert.True(line.Lib.openUartOfModbus());
                Assert.True(line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0));
                line.WaitFor("D03", 0x01, 0x03, 0x02, 0x00, 0x64, 0xB9, 0xAF);
            }
        }

        [Fact]
        public void OpenReportsBadSettings()
        {
            // A port that does not exist fails the open with E00. Stop bits of 3 give E02 and
            // parity Mark gives E03, and in both of those cases nothing can be sent afterwards.
            using (Line line = new Line("/dev/ttyUSB99"))
            {
                Assert.False(line.Lib.openUartOfModbus());
                line.WaitFor("E00");
            }
            using (Line line = new Line(Port, "None", "3"))
            {
                line.Lib.openUartOfModbus();
                line.WaitFor("E02");
                Assert.False(line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0));
            }
            using (Line line = new Line(Port, "Mark"))
            {
                line.Lib.openUartOfModbus();
                line.WaitFor("E03");
                Assert.False(line.Lib.sendModbusMsg(1, 0x03, 0, 1, null, 0));
            }
        }

        [Fact]
        public void PollListAndPolling()
        {
            using (Line line = new Line(Port))
            {
                line.Lib.openUartOfModbus();
                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(1, 8, 8, 4, 4));
                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(2, 0, 0, 2, 2));
                line.Lib.startModbusWork();

                // Slave 1 has 8 entries in each bit table and 4 in each register table, so its
                // round runs D01 to D04. The raw M00 of its first reply comes along with the
                // decoded D01.
                line.WaitFor("M00", 0x01, 0x01, 0x01, 0x55, 0x91, 0xB7);
                line.WaitFor("D01", 0x01, 0x01, 0x01, 0x55, 0x91, 0xB7);
                line.WaitFor("D02", 0x01, 0x02, 0x01, 0x49, 0x60, 0x7E);
                line.WaitFor("D03", 0x01, 0x03, 0x08, 0x00, 0x64, 0x00, 0x65, 0x00, 0x66, 0x00, 0x67, 0x5D, 0xEC);
                byte[] inputRegisters1 = { 0x01, 0x04, 0x08, 0x03, 0xE8, 0x03, 0xE9, 0x03, 0xEA, 0x03, 0xEB, 0x30, 0xFD };
                line.WaitFor("D04", inputRegisters1);
                line.WaitFor("D03", 0x02, 0x03, 0x04, 0x00, 0xC8, 0x00, 0xC9, 0x88, 0x9B);
                line.WaitFor("D04", 0x02, 0x04, 0x04, 0x07, 0xD0, 0x07, 0xD1, 0x0A, 0x65);
                // No report for slave 2 carries a function code other than 3 or 4, since its bit
                // tables have length 0.
                Assert.DoesNotContain(line.Events, e => e.Value != null && e.Value[0] == 2 && e.Value[1] != 3 && e.Value[1] != 4);

                // A whole round after slave 1's first D04 since the delete, where slave 2 would come next.
                line.Lib.deletAllModbusSalve(2);
                line.Clear();
                line.WaitFor("D04", inputRegisters1);
                line.Clear();
                line.WaitFor("D04", inputRegisters1);
                Assert.DoesNotContain(line.Events, e => e.Value != null && e.Value[0] == 2);

                // With an empty list nothing is reported even though the scan is still started.
                // Adding a slave back resumes polling without another call to startModbusWork.
                line.Lib.clearAllModbusSalve();
                line.AssertQuiet();

                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(1, 8, 8, 4, 4));
                line.WaitFor("D01");
                line.Lib.stopModbusWork();
                line.AssertQuiet();
            }
        }

        [Fact]
        public void ManualWrites()
        {
            using (Line line = new Line(Port))
            {
                line.Lib.openUartOfModbus();
                line.Lib.addModbusSlaveScanList(new DeviceMdEnty(1, 16, 0, 0, 8));
                line.Lib.startModbusWork();

                // Each write's reply is followed by a poll that shows it, before the next write goes
                // out: the scan is restarted only after the Dxx event is raised.
                Assert.True(line.Lib.sendModbusMsg(1, 0x05, 9, 1, new byte[] { 0xFF, 0x00 }, 1));
                // The write gets an F00 report and a D05 report, the second once the echo from the
                // slave is decoded.
                line.WaitFor("F00");
                line.WaitFor("D05");
                // Coil 9 is bit 1 of the second data byte, so 0x55 becomes 0x57.
                line.WaitFor("D01", 0x01, 0x01, 0x02, 0x55, 0x57, 0xC7, 0x52);
                line.Lib.sendModbusMsg(1, 0x0F, 10, 4, new byte[] { 0x00 }, 1);
                line.WaitFor("D0F");
                // Clearing coils 10 to 13 clears bits 2 to 5 of that byte: 0x57, or 0101 0111,
                // becomes 0x43, or 0100 0011.
                line.WaitFor("D01", 0x01, 0x01, 0x02, 0x55, 0x43, 0xC7, 0x5D);
                line.Lib.sendModbusMsg(1, 0x06, 4, 1, new byte[] { 0x12, 0x34 }, 1);
                line.WaitFor("D06");
                // Register 4, the fifth pair of data bytes, now holds 0x1234.
                line.WaitFor("D03", 0x01, 0x03, 0x10, 0x00, 0x64, 0x00, 0x65, 0x00, 0x66, 0x00, 0x67,
                    0x12, 0x34, 0x00, 0x69, 0x00, 0x6A, 0x00, 0x6B, 0xAB, 0x80);
                line.Lib.sendModbusMsg(1, 0x10, 5, 2, new byte[] { 0x0A, 0x0B, 0x0C, 0x0D }, 2);
                line.WaitFor("D10");
                // Registers 5 and 6 take 0x0A0B and 0x0C0D from the four data bytes.
                line.WaitFor("D03", 0x01, 0x03, 0x10, 0x00, 0x64, 0x00, 0x65, 0x00, 0x66, 0x00, 0x67,
                    0x12, 0x34, 0x0A, 0x0B, 0x0C, 0x0D, 0x00, 0x6B, 0xE0, 0x6D);
                // Four writes give exactly four F00 reports, so none of the polls raised one.
                Assert.Equal(4, line.Events.Count(e => e.Key == "F00"));
                // No poll's reply is left on the line for the next test.
                line.Lib.stopModbusWork();
                line.Settle();
            }
        }
    }
}
