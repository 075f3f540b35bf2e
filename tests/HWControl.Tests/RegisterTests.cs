/*
 * Checks that Register and RegisterSet write field values to their bit positions and byte
 * addresses on Apply, and read them back from the board. A set of three registers at 0x80 spans
 * 0x80, 0x84 and 0x88, four bytes apart.
 */
using Agilent.CommonBaseband.HWControl;
using Xunit;

namespace HWControl.Tests
{
    public class RegisterTests
    {
        [Fact]
        public void FieldsLandAtTheirBitsAndAddressesAndReadBack()
        {
            Board board = Board.Get("RegisterTests");
            using (PortLocal port = new PortLocal())
            {
                port.Connect("RegisterTests");
                Register reg = new Register(port, Port.BuildTarget(Port.RX, 0, 0x40));
                RegisterField high = new RegisterField(reg, 8, 0xF);
                high.Value = 0x15;      // only the 4 bits of the mask stay
                reg.SetField(true, 0, 1);
                // Worked: 0x15 masked to 0x5 and shifted left by 8 is 0x500, and setting bit 0
                // makes 0x501.
                reg.Apply(false);
                Assert.Equal(0x501, board[0x40]);

                RegisterSet set = new RegisterSet(port, Port.BuildTarget(Port.RX, 0, 0x80), 3);
                RegisterSetField field = new RegisterSetField(set, 2, 4, 0xFF);
                field.Value = 0xAB;
                set.SetField(3, 0, 3, 1);
                // 0xAB shifted left by 4 becomes 0xAB0 in the third register at 0x88; the other
                // field's 3 lands in the second register at 0x84.
                set.Apply(false);
                Assert.Equal(0x3, board[0x84]);
                Assert.Equal(0xAB0, board[0x88]);

                board[0x88] = 0x5C0;
                board[0x40] = 0x700;
                set.Read(null);
                reg.Read();
                // Read back: (0x5C0 >> 4) & 0xFF = 0x5C and (0x700 >> 8) & 0xF = 7, while bit 0 of
                // 0x700 is clear.
                Assert.Equal(0x5C, field.Value);
                Assert.Equal(7, high.Value);
                Assert.False(reg.GetFieldBoolean(0, 1));
            }
        }
    }
}
