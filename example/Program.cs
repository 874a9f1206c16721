/*
 * Drives one Modbus RTU master over the serial port named on the command line. It opens the port,
 * polls two slaves for one second, writes one holding register of slave 1, then stops polling and
 * closes the port. Every raw and decoded report is printed as its result code followed by the
 * frame bytes in decimal.
 */
using System;
using System.Threading;
using uartMD_Dll;

namespace Example
{
    /// <summary>
    /// 示例：打开串口，轮训从机1和2，写从机1的一个保持寄存器，再关闭。
    /// Usage: dotnet run --project example -- PORTNAME   (/dev/ttyUSB90, COM1)
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string openResult = "";
            ModbusRTU_Lib xModbus = new ModbusRTU_Lib(args[0], 9600, 8, "None", "1", 2);
            // 原始数据及结果码：Y00, E00..E03, F00, M00
            xModbus.ModbusRTU_EventCallback += (result, msg) =>
            {
                openResult = result;
                printMsg(result, msg);
            };
            // 解码结果：D01..D10, D00, AE0, PE0, CE0
            xModbus.ModbusRTU_DecodeCallback += printMsg;

            // The open counts only if it returns true and the last raw report seen by then is Y00;
            // otherwise the program exits with 1.
            if (!xModbus.openUartOfModbus() || openResult != "Y00")
                return 1;

            // 从机1读4张表；从机2不读线圈和离散输入。
            xModbus.addModbusSlaveScanList(new DeviceMdEnty(1, 8, 8, 4, 4));
            xModbus.addModbusSlaveScanList(new DeviceMdEnty(2, 0, 0, 2, 2));
            xModbus.startModbusWork();
            Thread.Sleep(1000);

            // 写从机1的保持寄存器0为0x1234，之后的D03带回此值。
            xModbus.sendModbusMsg(1, 0x06, 0, 1, new byte[] { 0x12, 0x34 }, 1);
            Thread.Sleep(500);

            xModbus.stopModbusWork();
            xModbus.closeUartOfModbus();
            return 0;
        }

        static void printMsg(string result, byte[] msg)
        {
            Console.WriteLine(result + " " + (msg == null ? "" : MY_DataChange.byteArray_String(msg, msg.Length)));
        }
    }
}
