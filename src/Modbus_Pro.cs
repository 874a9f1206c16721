/*
 * Builds Modbus request frames for one slave address and checks reply frames. The RTU builder
 * writes address, function code, fields and a CRC, low byte first. The TCP builder writes the same
 * function fields after a 7-byte header holding a transaction number, protocol 0, a length and the
 * unit address, with no CRC. Both assemble in a 300-byte scratch buffer and return a copy trimmed
 * to the bytes written. ModbusRTU_Lib creates one instance per request with packet number 0 and
 * calls only the RTU builder.
 */
using System;

namespace uartMD_Dll
{
    class Modbus_Pro
    {
        /// <summary>
        /// 设备地址
        /// </summary>
        private byte deviceAddr;

        /// <summary>
        /// 帧序号
        /// </summary>
        private ushort packageNum;

        /// <summary>
        /// tempNum becomes the transaction number of TCP frames; the RTU methods ignore it.
        /// </summary>
        public Modbus_Pro(byte tempAddr, ushort tempNum)
        {
            this.deviceAddr = tempAddr;
            this.packageNum = tempNum;
        }


        /// <summary>
        /// 用于组包协议的主干函数，其中设备地址，帧总数因为创建类的时候已经传入，
        /// 比如主机地址，封包个数x主动轮训的时候则用。
        /// 此处主要组织 5个参数：cmdTe. addrTe. lenTe. msgBuf.msgLen。
        /// </summary>
        /// <param name="cmdTe"></param>
        /// <param name="addrTe"></param>
        /// <param name="lenTe"></param>
        /// <param name="msgBuf"></param>
        /// <param name="msgLen"></param>
        /// <returns></returns>
        public byte[] makeModbusRtu_Packaget(int cmdTe, int addrTe, int lenTe, byte[] msgBuf, int msgLen)
        {


            byte[] buf = new byte[300];
            UInt16 i = 0;
            buf[i++] = deviceAddr;
            //判断功能码
            switch (cmdTe)
            {
                //读线圈，读离线点，读保持寄存器 读输入寄存器 拓展位
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                case 0x42:
                    {
                        // A read request holds code, start address and quantity, each 16-bit value
                        // big-endian. Slave 1, code 3, address 0 and quantity 10 give 01 03 00 00
                        // 00 0A before the CRC.
                        buf[i++] = (byte)(cmdTe & 0xFF);
                        buf[i++] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++] = (byte)((addrTe) & 0xFF);
                        buf[i++] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++] = (byte)((lenTe) & 0xFF);
                    }
                    break;
                //写单个线圈和单写单个寄存器 拓展位
                case 0x05:
                case 0x06:
                case 0x41:
                    {
                        buf[i++] = (byte)(cmdTe & 0xFF);
                        buf[i++] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++] = (byte)((addrTe) & 0xFF);
                        // Value bytes are copied only when msgLen is 1, and then msgBuf needs two
                        // bytes, such as FF 00 to switch a coil on. Any other msgLen ends the
                        // frame after the address.
                        if (1 == msgLen)
                        {
                            buf[i++] = msgBuf[0];
                            buf[i++] = msgBuf[1];
                        }
                    }
                    break;
                //写多线圈 扩展位
                case 0x0f:
                case 0x43:
                    {
                        buf[i++] = (byte)(cmdTe & 0xFF);

                        buf[i++] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++] = (byte)((addrTe) & 0xFF);

                        buf[i++] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++] = (byte)((lenTe) & 0xFF);
                        // msgLen is the data byte count and lenTe the coil count: 10 coils need 2
                        // bytes, so lenTe is 10 and msgLen is 2.
                        buf[i++] = (byte)(msgLen);
                        for (int k = 0; k < msgLen; k++)
                        {
                            buf[i++] = msgBuf[k];
                        }
                    }
                    break;
                //写多寄存器
                case 0x10:
                    {
                        buf[i++] = (byte)(cmdTe & 0xFF);

                        buf[i++] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++] = (byte)((addrTe) & 0xFF);

                        buf[i++] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++] = (byte)((lenTe) & 0xFF);
                        // msgLen counts registers here: 3 registers give a byte count of 6, and 6
                        // bytes are copied from msgBuf.
                        buf[i++] = (byte)((msgLen << 1) & 0xFF);
                        for (int k = 0; k < (msgLen << 1); k++)
                        {
                            buf[i++] = msgBuf[k];
                        }
                    }
                    break;
                // Unknown codes write no function byte, so the frame is just the address and the
                // CRC, 3 bytes in all.
                default:
                    break;

            }
            // The CRC covers every byte written so far, the address included.
            int sum = MY_DataChange.CRCCalc(buf, i);
            buf[i++] = (byte)(sum & 0xFF);
            buf[i++] = (byte)((sum >> 8) & 0xFF);
            byte[] sereiPackge = new byte[i];
            Array.Copy(buf, sereiPackge, i);
            return sereiPackge;

        }


        /// <summary>
        /// Writes the function fields from index 7 while i counts only those bytes. The header is
        /// filled in front once the length is known.
        /// </summary>
        public byte[] makeModbusTcp_Packaget(int cmdTe, int addrTe, int lenTe, byte[] msgBuf, int msgLen)
        {

            byte[] buf = new byte[300];
            UInt16 i = 0;

            //判断功能码
            switch (cmdTe)
            {
                //读线圈，读离线点，读保持寄存器 读输入寄存器
                case 0x01:
                case 0x02:
                case 0x03:
                case 0x04:
                    {
                        // i++ + 7 writes at i + 7 and then advances i, so the first function byte
                        // lands at index 7.
                        buf[i++ + 7] = (byte)(cmdTe & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe) & 0xFF);
                        buf[i++ + 7] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((lenTe) & 0xFF);
                    }
                    break;
                //写单个线圈和单写单个寄存器
                case 0x05:
                case 0x06:
                    {
                        buf[i++ + 7] = (byte)(cmdTe & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe) & 0xFF);
                        // Same single-write rule as the RTU builder: value bytes only when msgLen
                        // is 1.
                        if (1 == msgLen)
                        {
                            buf[i++ + 7] = msgBuf[0];
                            buf[i++ + 7] = msgBuf[1];
                        }

                    }
                    break;
                //写多线圈
                case 0x0f:
                    {
                        buf[i++ + 7] = (byte)(cmdTe & 0xFF);

                        buf[i++ + 7] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe) & 0xFF);

                        buf[i++ + 7] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((lenTe) & 0xFF);
                        buf[i++ + 7] = (byte)(msgLen);
                        for (int k = 0; k < msgLen; k++)
                        {
                            buf[i++ + 7] = msgBuf[k];
                        }
                    }
                    break;
                //写多寄存器
                case 0x10:
                    {
                        buf[i++ + 7] = (byte)(cmdTe & 0xFF);

                        buf[i++ + 7] = (byte)((addrTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((addrTe) & 0xFF);

                        buf[i++ + 7] = (byte)((lenTe >> 8) & 0xFF);
                        buf[i++ + 7] = (byte)((lenTe) & 0xFF);
                        buf[i++ + 7] = (byte)((msgLen << 1) & 0xFF);
                        for (int k = 0; k < (msgLen << 1); k++)
                        {
                            buf[i++ + 7] = msgBuf[k];
                        }
                    }
                    break;
                default:
                    break;

            }

            //6个字节的头和一个字节的设备地址，tcp不需要crc
            buf[0] = (byte)(((packageNum) >> 8) & 0xFF);
            // The transaction number is written big-endian in bytes 0 and 1.
            buf[1] = (byte)(((packageNum)) & 0xFF);

            // Bytes 2 and 3 are the protocol identifier, 0 for Modbus.
            buf[2] = 0;
            buf[3] = 0;
            //+1 是因为要加上设备地址字节， tcp的6个字节不算。
            buf[4] = (byte)(((i + 1) >> 8) & 0xFF);
            // For a read, i is 5, so the length field is 6 and the finished frame is 12 bytes.
            buf[5] = (byte)(((i + 1)) & 0xFF);

            buf[6] = deviceAddr;
            //回填总长度
            i = (ushort)(i + 7);


            byte[] sereiPackge = new byte[i];
            Array.Copy(buf, sereiPackge, i);
            return sereiPackge;


        }

        /// <summary>
        /// 解析收到的modbus RTU帧：0=正确，1=地址不符或长度不足，2=异常回应，3=CRC错误，4=不支持的功能码。
        /// </summary>
        /// <param name="addrTe"></param>
        /// <param name="msgBuf"></param>
        /// <param name="msgLen"></param>
        public int decodeModbusRtuMsg(int addrTe, byte[] msgBuf, int msgLen)
        {
            // The addrTe argument is not used by either decoder.
            //检测设备地址。
            if ((this.deviceAddr != msgBuf[0]) || (4 > msgLen))
            {
                //别人的信息，按没有回应
                return 1;
            }
            else if (msgBuf[1] > 0x80)
            {
                //从机返回异常码
                return 2;
            }
            else
            {
                //计算CRC 16
                int mySum = MY_DataChange.CRCCalc(msgBuf, msgLen - 2);
                // Address and minimum length are checked first, then the exception bit, so neither
                // a short frame nor an exception reply is CRC-checked. msgLen, not msgBuf.Length,
                // marks where the CRC sits, low byte first.
                int yourSum;
                yourSum = msgBuf[msgLen - 1];
                yourSum <<= 8;
                yourSum += msgBuf[msgLen - 2];
                if (mySum == yourSum)
                {
                    //功能码只接受0x01~0x04及扩展的0x41、0x42、0x43
                    if (msgBuf[1] > 0x04)
                    {
                        // After a good CRC, only codes up to 0x04 and 0x41 to 0x43 give 0. A
                        // correct reply to a 0x06 write, for example, gives 4.
                        if ((0x41 != msgBuf[1]) && (msgBuf[1] != 0x42) && (msgBuf[1] != 0x43))
                        {
                            return 4;
                        }
                    }
                    return 0;
                }
                else
                {
                    return 3;
                }
            }
        }

        /// <summary>
        /// Compares msgBuf[0] with the address, so it takes a frame that starts at the unit
        /// address, not at the 6-byte header. No CRC is checked, and any code above 0x04, including
        /// 0x41 to 0x43, gives 4.
        /// </summary>
        public int decodeModbusTcpMsg(int addrTe, byte[] msgBuf, int msgLen)
        {
            if ((this.deviceAddr != msgBuf[0]) || (4 > msgLen))
            {
                //别人的信息，按没有回应
                return 1;
            }
            else if (msgBuf[1] > 0x80)
            {
                //从机返回异常码
                return 2;
            }
            else if (msgBuf[1] > 0x04)
            {
                return 4;
            }


            return 0;
        }
    }
}
