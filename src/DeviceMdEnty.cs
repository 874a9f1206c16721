/*
 * Holds one polled slave: its Modbus address and how many coils, discrete inputs, input registers
 * and holding registers to read. The scan loop in ModbusRTU_Lib reads each count starting at
 * address 0 and skips any count of 0.
 */
using System.IO.Ports;

/// <summary>
/// 用作主机的时候进行主动轮训的节点信息。
/// </summary>
namespace uartMD_Dll
{
    public class DeviceMdEnty
    {
        int iSlaveAddr;
        int iCoilLen;
        int iDiscLen;
        int iInputRegLen;
        int iHoldingRegLen;

        /// <summary>
        /// Nothing is validated here. A count of 0 turns that read off in the scan loop, and the
        /// address is cast to a byte when a request is built.
        /// </summary>
        public DeviceMdEnty(int SlaveAddr,int CoilLen,int DiscLen,int InputRegLen,int HoldingRegLen)
        {
            this.iSlaveAddr = SlaveAddr;
            this.iCoilLen = CoilLen;
            this.iDiscLen = DiscLen;
            this.iInputRegLen = InputRegLen;
            this.iHoldingRegLen = HoldingRegLen;
        }
        public int xSlaveAddr
        {
            set { iSlaveAddr=value;}
            get { return iSlaveAddr;}
        }
        public int xCoilLen
        {
            set { iCoilLen = value;}
            get { return iCoilLen;}
        }
        public int xDiscLen
        {
            set { iDiscLen = value;}
            get{ return iDiscLen;}
        }
        public int xInputRegLen
        {
            set { iInputRegLen = value;}
            get{ return iInputRegLen;}
        }
        public int xHoldingRegLen
        {
            set { iHoldingRegLen = value;}
            get{ return iHoldingRegLen;}
        }
    }
}
