using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Agilent.NPIM943X.Debug.Tests
{
    /// <summary>
    /// Every job through Register_Debug over the stand-in board of stubs/FTDI_Op.cs. The board is
    /// one static register file, so these tests must not run in parallel.
    /// </summary>
    public class Register_DebugTests : IDisposable
    {
        private readonly Register_Debug debug = new Register_Debug();
        /// <summary>
        /// A Windows Forms timer ticks only while a message loop runs, which a modal dialog
        /// supplies.
        /// </summary>
        private readonly Timer dialogCloser = new Timer { Interval = 50 };
        private int dialogsClosed;

        public Register_DebugTests()
        {
            // Closes each dialog the library opens; it ticks inside the dialog's own message loop.
            dialogCloser.Tick += (sender, e) =>
            {
                // ToList copies the open forms because closing one changes Application.OpenForms
                // during the loop.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().ToList())
                {
                    dialog.Close();
                    dialogsClosed++;
                }
            };
            dialogCloser.Start();
        }

        public void Dispose()
        {
            dialogCloser.Dispose();
        }

        // What the board's converter does: raise status bit 0 and leave a raw count in the value register.
        private void Convert(string count)
        {
            debug.Write_Data("1", debug.Status_Reg_address);
            debug.Write_Data(count, debug.ABUS_Value_address);
        }

        [Fact]
        public void PowerUpOpensTheLinkAndStepsTheSupplyToF()
        {
            // Closing first means the power-up under test starts from a closed link.
            debug.Close_Debug();
            Assert.Equal(1, debug.Ininitial_Debug(true));
            Assert.Equal("0000000F", debug.Read_Data(debug.PowerSupply_address));
        }

        [Fact]
        public void PowerDownStepsTheSupplyToZeroAndClosesTheLink()
        {
            debug.Ininitial_Debug();
            Assert.Equal("0000000F", debug.Read_Data(debug.PowerSupply_address));
            debug.Close_Debug();
            // The stub gives no bytes while the link is closed, so the read comes back empty.
            Assert.Equal("", debug.Read_Data(debug.PowerSupply_address));
            // Reopening the stub directly, not through Ininitial_Debug, avoids stepping the supply
            // up again, so the zero left by power down stays visible.
            Register_Debug.myFTDI.Init_FDTIDevice(4, Register_Debug.OPEN_PORT);
            Assert.Equal("00000000", debug.Read_Data(debug.PowerSupply_address));
        }

        [Fact]
        public void WrittenHexReadsBackAsEightUppercaseDigits()
        {
            debug.Ininitial_Debug();
            debug.Write_Data("a1b", debug.Board_Control_address);
            Assert.Equal("00000A1B", debug.Read_Data(debug.Board_Control_address));
        }

        /// <summary>
        /// Empty, non-hex and nine-digit inputs; the nine-digit one raises two dialogs.
        /// </summary>
        [Theory]
        [InlineData("", 1)]
        [InlineData("12G4", 1)]
        [InlineData("123456789", 2)]
        public void WriteDataRefusesBadInputWithDialogsAndSendsNothing(string input, int dialogs)
        {
            debug.Ininitial_Debug();
            debug.Write_Data("12345678", debug.Board_Control_address);
            debug.Write_Data(input, debug.Board_Control_address);
            Assert.Equal(dialogs, dialogsClosed);
            // The register still holds the earlier value, so nothing reached the board.
            Assert.Equal("12345678", debug.Read_Data(debug.Board_Control_address));
        }

        // 0xA000 is 2.5 V on the ±10 V scale.
        [Theory]
        [InlineData(5, "00000015", "    2.500 V")]
        [InlineData(16, "00000020", "  200.000 Degree")]
        [InlineData(17, "00000021", "    2.500 V")]
        [InlineData(20, "00000024", "    1.667 A")]
        public void PowerSupplyAbusSelectsTheChannelAndConverts(int code, string channel, string reading)
        {
            debug.Ininitial_Debug();
            Convert("A000");
            Assert.Equal(2.5, debug.ReadPowersupplyAbusvalue(code));
            Assert.Equal("0000000D", debug.Read_Data(debug.Debug_ABUS_address));
            // The expected channel register is the code plus 0x10, for example 5 gives 0x15 and 20
            // gives 0x24.
            Assert.Equal(channel, debug.Read_Data(debug.Power_ABUS_address));
            Assert.Equal(reading, debug.ReadPowersupplyAbus(code));
            Assert.Equal(0, dialogsClosed);
        }

        [Fact]
        public void RFIOTemperatureIsOneHundredPerVolt()
        {
            debug.Ininitial_Debug();
            Convert("8800");
            // 62.5 at one hundred per volt means the count 0x8800 reads as 0.625 V.
            Assert.Equal(62.5, debug.ReadRFIOTemp());
            Assert.Equal("0000000B", debug.Read_Data(debug.Debug_ABUS_address));
        }

        [Fact]
        public void StatusBitNeverSetGivesTheFailureValuesWithADialog()
        {
            debug.Ininitial_Debug();
            // With status bit 0 clear the reads below fail, each giving its failure value and one
            // dialog.
            debug.Write_Data("0", debug.Status_Reg_address);
            Assert.Equal("", debug.ReadPowersupplyAbus(3));
            Assert.Equal(-999, debug.ReadPowersupplyAbusvalue(3));
            Assert.Equal(-999, debug.ReadRFIOTemp());
            Assert.Equal(3, dialogsClosed);
        }
    }
}
