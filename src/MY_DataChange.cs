/*
 * Static helpers that turn bytes into text and hex text into bytes, plus the Modbus CRC-16.
 * Modbus_Pro appends the CRC to requests and ModbusRTU_Lib checks replies against it;
 * byteArray_String formats frames for console logging. The class holds no state.
 */
using System;

namespace uartMD_Dll
{
    /// <summary>
    /// 客户端自己写的数据类型间的转化函数。微软有些没有或者不易使用。
    /// </summary>
    /// 
    public static class MY_DataChange
    {

        /// <summary>
        /// 将字节数组的前len个字节按十进制转成以逗号分隔的字符串。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="len"></param>
        /// <returns></returns>

        public static string byteArray_String(byte[] msg, int len)
        {

            // Every value gets a trailing comma, so {1, 2} with len 2 gives "1,2,". A len of 0
            // gives an empty string, and a len beyond msg.Length throws.
            string xx = "";
            for (int i = 0; i < len; i++)
            {
                xx += Convert.ToString(msg[i]);
                xx += ",";
            }
            return xx;
        }
        /// <summary>
        /// 两位十六进制字符转成一个字节，如"B2"==>0xB2。
        /// </summary>
        /// <param name="temp"></param>
        /// <returns></returns>
        public static byte HexToByte(string temp)
        {
            // Only the first two characters are read, so a shorter string throws. For "B2", 'B'
            // gives 11, the shift makes 0xB0, and '2' adds 2 for 0xB2. An invalid first character
            // leaves a high nibble of 0.
            byte iReturn;
            char b = temp[0];
            char c = temp[1];

            if (b >= 'A' && b <= 'F')
            {
                iReturn = (byte)(b - 'A' + 10);
            }
            else if (b >= '0' && b <= '9')
            {
                iReturn = (byte)(b - '0');
            }
            else if (b >= 'a' && b <= 'f')
            {
                iReturn = (byte)(b - 'a' + 10);
            }
            else
            {
                iReturn = 0;
            }
            //左移4位
            iReturn <<= 4;
            if (c >= 'A' && c <= 'F')
            {
                iReturn += (byte)(c - 'A' + 10);
            }
            else if (c >= '0' && c <= '9')
            {
                iReturn += (byte)(c - '0');
            }
            else if (c >= 'a' && c <= 'f')
            {
                iReturn += (byte)(c - 'a' + 10);
            }
            else
            {
                // An invalid second character clears the high nibble as well, so "Bx" gives 0, not
                // 0xB0.
                iReturn = 0;
            }

            return iReturn;
        }

        /// <summary>
        /// 单个ASCII十六进制字符转成数值，如'C'==>0x0C
        /// </summary>
        /// <param name="tData"></param>
        /// <returns></returns>
        public static byte AsciiToBCD_Low(byte tData)
        {
            byte iReturn;
            // Convert.ToChar maps the byte straight to a char. Anything that is not 0-9, A-F or
            // a-f returns 0, the same as '0'.
            char b = Convert.ToChar(tData);

            if (b >= 'A' && b <= 'F')
            {
                iReturn = (byte)(b - 'A' + 10);
            }
            else if (b >= '0' && b <= '9')
            {
                iReturn = (byte)(b - '0');
            }
            else if (b >= 'a' && b <= 'f')
            {
                iReturn = (byte)(b - 'a' + 10);
            }
            else
            {
                iReturn = 0;
            }
            return iReturn;
        }
        /// <summary>
        /// 0x0B-->'B'
        /// </summary>
        /// <param name="tData"></param>
        /// <returns></returns>

        public static char HexByte_Char(byte tData)
        {
            // Inputs above 15 give the null character. An input of 11 gives 11 - 10 + 'A', which
            // is 'B'.
            if (tData > 15)
                return '\0';
            if (tData < 10)
            {
                return (char)(tData + '0');
            }
            else
            {
                return (char)(tData - 10 + 'A');
            }
        }

        /// <summary>
        /// 按照modbus协议计算crc校验
        /// </summary>
        /// <param name="msgBuf"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static int CRCCalc(byte[] msgBuf, int len)
        {
            // Start at 0xFFFF and XOR in each byte. Then shift right eight times, XOR-ing 0xA001
            // whenever the bit shifted out was 1. Frames store the result low byte first: for 01
            // 03 00 00 00 01 it is 0x0A84, sent as 84 0A.
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= msgBuf[i];
                for (byte j = 0; j < 8; j++)
                {
                    int temp = crc & 0x01;
                    crc >>= 1;
                    crc &= 0x7FFF;
                    if (temp == 1)
                    {
                        crc ^= 0xA001;

                    }
                    crc = crc & 0xFFFF;

                }
            }


            return crc;


        }

    }
}
