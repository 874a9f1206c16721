/*
 * Pins down the helper conversions of MY_DataChange with fixed inputs: the Modbus CRC, hex text
 * and digits, and the formatting of byte arrays.
 */
using uartMD_Dll;
using Xunit;

namespace uartMD_Dll.Tests
{
    public class MY_DataChangeTests
    {
        [Fact]
        public void CRCCalcOfAKnownFrame()
        {
            // 01 03 00 00 00 0A goes on the line as 01 03 00 00 00 0A C5 CD.
            Assert.Equal(0xCDC5, MY_DataChange.CRCCalc(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }, 6));
        }

        [Fact]
        public void HexDigits()
        {
            Assert.Equal(0xB2, MY_DataChange.HexToByte("B2"));
            Assert.Equal(0xAF, MY_DataChange.HexToByte("aF"));
            // A non-hex high digit counts as zero, while a non-hex low digit turns the whole byte
            // to zero.
            Assert.Equal(0x05, MY_DataChange.HexToByte("Z5"));
            Assert.Equal(0x00, MY_DataChange.HexToByte("5Z"));

            Assert.Equal(0x0C, MY_DataChange.AsciiToBCD_Low((byte)'C'));
            Assert.Equal(0x0C, MY_DataChange.AsciiToBCD_Low((byte)'c'));
            Assert.Equal(0x07, MY_DataChange.AsciiToBCD_Low((byte)'7'));
            Assert.Equal(0x00, MY_DataChange.AsciiToBCD_Low((byte)'G'));

            Assert.Equal('B', MY_DataChange.HexByte_Char(0x0B));
            Assert.Equal('9', MY_DataChange.HexByte_Char(0x09));
            // A value above 0x0F has no hex digit and comes back as the NUL character.
            Assert.Equal('\0', MY_DataChange.HexByte_Char(0x10));
        }

        [Fact]
        public void ByteArrayString()
        {
            // Only the first two bytes are written, each in decimal and followed by a comma.
            Assert.Equal("1,200,", MY_DataChange.byteArray_String(new byte[] { 1, 200, 3 }, 2));
        }
    }
}
