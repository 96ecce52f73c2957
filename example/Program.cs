using System;
using Agilent.NPIM943X.Debug;

/// <summary>
/// Calls each job of Register_Debug once, on the stand-in board of stubs/FTDI_Op.cs.
/// </summary>
class Program
{
    static void Main()
    {
        Register_Debug debug = new Register_Debug();

        int opened = debug.Ininitial_Debug(true);
        Console.WriteLine("Power up: " + opened + ", supply register " + debug.Read_Data(debug.PowerSupply_address));

        debug.Write_Data("1234ABCD", debug.Board_Control_address);
        Console.WriteLine("Board control register: " + debug.Read_Data(debug.Board_Control_address));

        // The stand-in board is plain registers: set status bit 0 and leave a raw count (0xA000 is
        // 2.5 V) in the value register, as the board's converter would.
        debug.Write_Data("1", debug.Status_Reg_address);
        debug.Write_Data("A000", debug.ABUS_Value_address);
        Console.WriteLine("ABUS channel 5:  " + debug.ReadPowersupplyAbus(5));
        Console.WriteLine("ABUS channel 16: " + debug.ReadPowersupplyAbus(16));
        Console.WriteLine("ABUS channel 20: " + debug.ReadPowersupplyAbus(20));
        Console.WriteLine("RFIO temperature: " + debug.ReadRFIOTemp());

        debug.Close_Debug();
        Console.WriteLine("Power down: link closed");
    }
}
