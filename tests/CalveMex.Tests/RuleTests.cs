/*
 * Unit checks of the tool's helpers outside a full run: the line parser, the CRC-8 routine and the
 * filter on serial port names.
 */
using System.Text;
using WinProtocol.Protocols;
using Xunit;

namespace CalveMex.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ParserJoinsLineSplitOverTwoWrites()
        {
            MyParser parser = new MyParser();
            // A fragment without a line end yields no sentence; it is held until the rest arrives.
            parser.Write("+MCUBIN:Li");
            Assert.Null(parser.NextSentence());
            parser.Write("ne1 OK\r\n");
            Assert.Equal("+MCUBIN:Line1 OK\r\n", parser.NextSentence().ToString());
            Assert.Null(parser.NextSentence());
        }

        [Fact]
        public void ParserReturnsLinesOfOneWriteInOrder()
        {
            MyParser parser = new MyParser();
            // The trailing AT has no line end, so it stays buffered and the fourth call returns
            // null.
            parser.Write("AT+MCUCMD=1\r\n+MCUCMD=1:Mcuv V1\r\nOK\r\nAT");
            Assert.Equal("AT+MCUCMD=1\r\n", parser.NextSentence().ToString());
            Assert.Equal("+MCUCMD=1:Mcuv V1\r\n", parser.NextSentence().ToString());
            Assert.Equal("OK\r\n", parser.NextSentence().ToString());
            Assert.Null(parser.NextSentence());
        }

        [Fact]
        public void Crc8UsesPolynomial07()
        {
            using (MainForm form = new MainForm())
            {
                // The ASCII digits 1 to 9 are the usual check input for CRC routines; 0xF4 is the
                // value expected for polynomial 0x07.
                Assert.Equal(0xF4, form.CRC8(Encoding.ASCII.GetBytes("123456789")));
            }
        }

        [Fact]
        public void PortNamesComeBackUnfilteredWithoutWmi()
        {
            string[] ports = { "/dev/ttyS0", "/dev/ttyUSB0", "COM1" };
            Assert.Equal(ports, MainForm.GetATPortNames(ports));
        }
    }
}
