/*
 * Drives a board's registers over an FTDI SPI link. String_To_DataBuffer packs each register
 * access into a short bit frame, which Write_Data sends and Read_Data clocks back, both through
 * one static FTDI_Op shared by every instance. Ininitial_Debug opens the device and steps the
 * power-supply register through a fixed write sequence, and Close_Debug steps it back and closes
 * the device, so it must come last. The ABUS readers pick a source, start a conversion through the
 * command register, poll bit 0 of the status register, then read a count and scale it to volts,
 * degrees or amperes.
 */
using System;
using System.Windows.Forms;
using Agilent.NPITestbase.FTDIoperation;

using System.Threading;

namespace Agilent.NPIM943X.Debug
{
    public class Register_Debug
    {
        /// <summary>
        /// Static, so every Register_Debug instance shares one device handle, and Close_Debug on
        /// any instance closes it for all of them.
        /// </summary>
        public static FTDI_Op myFTDI = new FTDI_Op();
        public const int MAX_CONTROLS_NUM = 100;

        public string[] textbox_string_save = new string[MAX_CONTROLS_NUM];

        public const int MSB = 1;	// SPIDATA(MSB/LSB)	
        public const int CS = 0;	//TCLK		(W/R)		
        public const int VE = 1;	//Row(c)		(X/Y)		
        public const int ADDED_CLOCK = 3;	//Block(c)	
        public const int CLK = 4;	//Addr	(Column)	

        public const int SPI_number = 0;	//Number of SPIs	(Reg_NxtMask)	

        public const int OPEN_PORT = 0;  // USB0

        /// <summary>
        /// Register addresses go into a 6-bit field of the frame, so the valid range is 0 to 63,
        /// and FPGA_Reset_address already uses the top value.
        /// </summary>
        public int PowerSupply_address = 1;
        public int RFIOControlDownconverter_address = 2;
        public int RFIOControlModulator_address = 3;
        public int Power_ABUS_address = 4;
        public int Debug_ABUS_address = 5;
        public int ABUS_Value_address = 6;
        public int Command_Reg_address = 28;
        public int Status_Reg_address = 29;
        public int Board_Control_address = 30;
        public int Board_Status_address = 31;
        public int FPGA_Low_Power_address = 61;
        public int FPGA_Version_address = 62;
        public int FPGA_Reset_address = 63;

        /// <summary>
        /// Data registers are 32 bits wide, so Write_Data accepts at most 8 hex digits.
        /// </summary>
        public const int REGISTER_BYTE_LENGTH = 4;
        /// <summary>
        /// A write frame is 6 bytes, while a read frame uses DATABUFFER_BYTE_LENGTH / 3 = 2 bytes
        /// because it carries no data field.
        /// </summary>
        public const int DATABUFFER_BYTE_LENGTH = 6;
        public const int DATABUFFER_BIT_LENGTH = 42;
        public const int READ_BIT_LENGTH = 10;
        public const int REGISTER_ADDRESS_BIT_LENGTH = 6;
        public const int READ_WRITE_Flag_BIT_LENGTH = 1;

        public const int WRITE_Flag = 0;
        public const int READ_Flag = 1;

        private const int DEBUG_SPI = 0;  //Master SPI

        public Register_Debug()
        {
        }

        public void Ininitial_Debug()
        {
            // The power-supply writes below assume this open succeeded, because this overload does
            // not check the result.
            myFTDI.Init_FDTIDevice(4, OPEN_PORT);
         
            // Each write sets one more low bit (08, 0C, 0E, 0F), and the 10 ms sleep between
            // writes reuses READ_BIT_LENGTH as its delay.
            Write_Data("08", PowerSupply_address);   //写入二进制0000 1000 power supply 复位
            Thread.Sleep(READ_BIT_LENGTH);
 
            Write_Data("0C", PowerSupply_address);   //写入二进制0000 1100 power supply 复位,关闭稳压
            Thread.Sleep(READ_BIT_LENGTH);
 
            Write_Data("0E", PowerSupply_address);  //写入二进制0000 1110 power supply 复位,关闭稳压,关12V电压和参考电压
            Thread.Sleep(READ_BIT_LENGTH);
 
            Write_Data("0F", PowerSupply_address);  //写入二进制0000 1111 power supply 复位,关闭稳压,关12V电压和参考电压
            Thread.Sleep(READ_BIT_LENGTH);
        }

        public int Ininitial_Debug(bool bCatchException)
        {
            // Only a return of 1 is treated as success, and the same value is handed back so the
            // caller can act on a failed open.
            int ret = myFTDI.Init_FDTIDevice(4, OPEN_PORT);
            if (ret == 1)
            {
                Write_Data("08", PowerSupply_address);   //写入二进制0000 1000 power supply 复位
                Thread.Sleep(READ_BIT_LENGTH);

                Write_Data("0C", PowerSupply_address);   //写入二进制0000 1100 power supply 复位,关闭稳压
                Thread.Sleep(READ_BIT_LENGTH);

                Write_Data("0E", PowerSupply_address);  //写入二进制0000 1110 power supply 复位,关闭稳压,关12V电压和参考电压
                Thread.Sleep(READ_BIT_LENGTH);

                Write_Data("0F", PowerSupply_address);  //写入二进制0000 1111 power supply 复位,关闭稳压,关12V电压和参考电压
                Thread.Sleep(READ_BIT_LENGTH);
            }
            return ret;
            
        }

        public void Close_Debug()
        {
            // This sequence clears the bits in a fixed order before the device is closed, so the
            // board is not left partly powered.
            Write_Data("0E", PowerSupply_address);  //写入二进制0000 1110 power supply 复位,关闭稳压,关12V电压和参考电压
            Thread.Sleep(READ_BIT_LENGTH);

            Write_Data("0B", PowerSupply_address);  //写入二进制0000 1011 power supply 开启12V电压和参考电压,关闭稳压
            Thread.Sleep(READ_BIT_LENGTH);

            Write_Data("08", PowerSupply_address);  //写入二进制0000 1000 power supply 开启稳压         
            Thread.Sleep(READ_BIT_LENGTH);

            Write_Data("0", PowerSupply_address);  //写入二进制0000 0000 power supply 开启稳压
            Thread.Sleep(READ_BIT_LENGTH);


            myFTDI.FDTI_close(); //关闭所有FTDI
        }
        /// <summary>
        /// Returns the scaled ABUS voltage, or -999 after showing a message box if the status
        /// register never reports ready.
        /// </summary>
        public double ReadPowersupplyAbusvalue(int ABUS_Read_Select)
        {
            string strAbus_Information = "0000000D";
            string strcontent = "00000001"; //Command 00000001 means free start DAC read by software . 

            int ABUS_Chanel_Ctrl = 0x0F;
            int Abus_Sel_Ch = 0;
            int Abus_Sel_Temp = 0;
            int ABUS_Sel_Ch_andTemp = 1;
            int ABUS_ADD_BIT = 0;
            int ABUS_LEngth = 4;
            int ABUS_CmdFlag = 1;
            string Status_Reg = "";
            int SendCmd_flag = 0;

            // Routes the debug ABUS function (code 0D) before the channel is chosen, so the
            // conversion reads the selected power-supply source.
            Write_Data(strAbus_Information, Debug_ABUS_address);//功能选择地址为Debug -ABUS
            // Selects 0 to 15 encode as 0x10 + select, and larger selects encode as 0x20 + (select
            // - 16). For example, select 3 gives 0x13 and select 20 gives 0x24.
            if (ABUS_Read_Select > ABUS_Chanel_Ctrl)
            {
                Abus_Sel_Ch = ABUS_Read_Select - ABUS_Chanel_Ctrl - 1;
                Abus_Sel_Temp = 1;
                ABUS_Sel_Ch_andTemp = 0;
                ABUS_ADD_BIT = (Abus_Sel_Temp << ABUS_CmdFlag) + ABUS_Sel_Ch_andTemp;
                ABUS_ADD_BIT = (ABUS_ADD_BIT << ABUS_LEngth) + Abus_Sel_Ch;

                // Convert.ToString yields lowercase hex such as "24", which Write_Data's character
                // check accepts.
                string str_ABUS_ADD_BIT = Convert.ToString(ABUS_ADD_BIT, 16);

                Write_Data(str_ABUS_ADD_BIT, Power_ABUS_address);//通道选择写入Power -ABUS
            }
            else
            {
                Abus_Sel_Ch = ABUS_Read_Select;
                Abus_Sel_Temp = 0;
                ABUS_Sel_Ch_andTemp = 1;
                ABUS_ADD_BIT = (Abus_Sel_Temp << ABUS_CmdFlag) + ABUS_Sel_Ch_andTemp;
                ABUS_ADD_BIT = (ABUS_ADD_BIT << ABUS_LEngth) + Abus_Sel_Ch;

                string str_ABUS_ADD_BIT = Convert.ToString(ABUS_ADD_BIT, 16);

                Write_Data(str_ABUS_ADD_BIT, Power_ABUS_address);//通道选择写入Power -ABUS
            }

            Write_Data(strcontent, Command_Reg_address); //Send Command


            // Polls up to 10 times, sleeping 100 ms after each not-ready or empty read, so the
            // wait is about one second at most. Bit 0 set means the conversion is done.
            for (int i = 0; i < 10; i++)
            {
                Status_Reg = Read_Data(Status_Reg_address);
                if (Status_Reg != "")
                {
                    int StatusRegdatainValue = Convert.ToInt32(Status_Reg, 16);
                    if ((StatusRegdatainValue & 1) == 1)
                    {
                        SendCmd_flag = 1;
                        break;
                    }

                }
                Thread.Sleep(100);

            }
            if (SendCmd_flag == 0)
            {
                MessageBox.Show("Read Status Register failed");
                return -999;
            }
            else
            {
                Status_Reg = Read_Data(ABUS_Value_address);
                // The count maps linearly onto about -10 to +10 V. For example, 0x8000 (32768)
                // gives 32768*20/65536 - 10 = 0 V, and 0xC000 gives 5 V.
                double readABUSdata = Convert.ToInt64(Status_Reg, 16);
                double CalcReadABUSdata = readABUSdata * 20 / 65536 - 10;

                return CalcReadABUSdata;
            }

        }
        public string ReadPowersupplyAbus(int ABUS_Read_Select)
        {
            string strReadABUS;
            int ampere = 19;
            double CalcReadABUSdata = ReadPowersupplyAbusvalue(ABUS_Read_Select);
            double temperature;

            // -999 is the failure value from ReadPowersupplyAbusvalue and becomes an empty string.
            if (CalcReadABUSdata == -999)
            {
                return "";
            }
            else
            {
                strReadABUS = String.Format("{0,9:F3}", CalcReadABUSdata) + " V";
                
                // Select 16 is read as a temperature sensor: 0.75 V gives (0.75 - 0.5) * 100 =
                // 25.000 Degree.
                if (ABUS_Read_Select == 16)
                {
                     temperature = (CalcReadABUSdata - 0.5) * 100;
                    strReadABUS = String.Format("{0,9:F3}", temperature) + " Degree";

                }
                else if (ABUS_Read_Select > ampere)
                {
                    double Rsense = CalcReadABUSdata / 1.5;
                    strReadABUS = String.Format("{0,9:F3}", Rsense) + " A";

                }
                return strReadABUS;
            }

        }

        /// <summary>
        /// Same start-and-poll sequence as ReadPowersupplyAbusvalue, but it selects function 0B and
        /// writes no channel. It returns volts * 100, so 0.25 V gives 25, and it returns -999 on
        /// timeout.
        /// </summary>
        public double ReadRFIOTemp()
        {
            string strAbus_Information = "0000000B";
            string strcontent = "00000001"; //Command 00000001 means free start DAC read by software . 

            string Status_Reg = "";
            int SendCmd_flag = 0;

            Write_Data(strAbus_Information, Debug_ABUS_address);//功能选择地址为Debug -ABUS            

            Write_Data(strcontent, Command_Reg_address); //Send Command


            for (int i = 0; i < 10; i++)
            {
                Status_Reg = Read_Data(Status_Reg_address);
                if (Status_Reg != "")
                {
                    int StatusRegdatainValue = Convert.ToInt32(Status_Reg, 16);
                    if ((StatusRegdatainValue & 1) == 1)
                    {
                        SendCmd_flag = 1;
                        break;
                    }

                }
                Thread.Sleep(100);

            }
            if (SendCmd_flag == 0)
            {
                MessageBox.Show("Read Status Register failed");
                return -999;
            }
            else
            {
                Status_Reg = Read_Data(ABUS_Value_address);
                double RFIOTempVaule = Convert.ToInt64(Status_Reg, 16);
                double CalcReadABUSdata = RFIOTempVaule * 20 / 65536 - 10;

                double temperature = CalcReadABUSdata * 100;

                return temperature;
            }


        }
        /// <summary>
        /// Frame layout from high to low bits: 6-bit address, then the 1-bit read/write flag, then
        /// 32 data bits for writes only, then 6 zero bits. Bytes are stored most significant first.
        /// </summary>
        private byte[] String_To_DataBuffer(string DataBuffer_string, int Register_Address, int Read_Write_Flag) //Cover string to byte
        {
            long DataBuffer_long = 0;//寄存器地址、读写位和数据依次拼接到该long中

            DataBuffer_long <<= REGISTER_ADDRESS_BIT_LENGTH;    //寄存器地址长度
            DataBuffer_long += Register_Address;
            DataBuffer_long <<= READ_WRITE_Flag_BIT_LENGTH;     //读写flag位 长度
            DataBuffer_long += Read_Write_Flag;

            // An empty string or the read flag takes the short 2-byte frame. For example, address
            // 29 with the read flag gives (29<<1)+1 = 0x3B, and shifting by 6 gives 0xEC0, so the
            // bytes are 0E C0.
            if ((DataBuffer_string != "") && (Read_Write_Flag == WRITE_Flag))
            {
                if (DataBuffer_string.Length > REGISTER_BYTE_LENGTH * 2)
                {
                    MessageBox.Show("Input Data is not matched with Bit_length");    //输入的数据长度超出限制
                    // A 1-byte array signals failure, and Write_Data tests for this by checking
                    // that the length is greater than 1.
                    return new byte[1];
                }

                DataBuffer_long = (DataBuffer_long << (REGISTER_BYTE_LENGTH * 8)) + Convert.ToInt64(DataBuffer_string, 16); //给long 32bit of the end assignment
                byte[] BufferByte = new byte[DATABUFFER_BYTE_LENGTH];

                // Example: address 1 with data "08" gives (2<<32)+8 = 0x200000008, and shifting by
                // 6 gives 0x8000000200, so the bytes are 00 80 00 00 02 00.
                DataBuffer_long <<= 6;           //左移六位,低六位补0

                for (int i = 0; i < BufferByte.Length; i++)
                {
                    BufferByte[BufferByte.Length - i - 1] = (byte)(DataBuffer_long >> (i * 8));  //低8位放在bytebuffer的高位,因为到FIFO的传送是按照从低到高位进行传输的
                }
                return BufferByte;
            }
            else
            {
                DataBuffer_long <<= 6;               //左移六位,低六位补0
                byte[] BufferByte = new byte[DATABUFFER_BYTE_LENGTH / 3];

                for (int i = 0; i < BufferByte.Length; i++)
                {
                    BufferByte[BufferByte.Length - i - 1] = (byte)(DataBuffer_long >> (i * 8));  //低8位放在bytebuffer的高位,因为到FIFO的传送是按照从低到高位进行传输的
                }

                return BufferByte;
            }

        }


        public void Write_Data(string DataBuffer_string, int Register_Address)  //perform write operation
        {
            if (DataBuffer_string != "")
            {
                for (int i = 0; i < DataBuffer_string.Length; i++)
                {
                    // Accepts only '0' to '9', 'A' to 'F' and 'a' to 'f'. Any other character
                    // aborts the write with a message box before anything is sent.
                    if (((DataBuffer_string[i] > '/') && (DataBuffer_string[i] < ':')) || ((DataBuffer_string[i] > '@') && (DataBuffer_string[i] < 'G'))
                         || ((DataBuffer_string[i] > '`') && (DataBuffer_string[i] < 'g')))
                    {

                    }
                    else
                    {
                        MessageBox.Show("Input String error");
                        return;
                    }
                }
                byte[] Databuffer = String_To_DataBuffer(DataBuffer_string, Register_Address, WRITE_Flag);
                if (Databuffer.Length > 1)
                    myFTDI.Send_data(DATABUFFER_BIT_LENGTH, Databuffer, MSB, VE, CS, ADDED_CLOCK); //写入 
                else { MessageBox.Show("Input String Covert to Data_Buffer fail"); }

            }
            else MessageBox.Show("No Input Data");

        }

        /// <summary>
        /// Returns the register as uppercase hex, two digits per byte, or an empty string when the
        /// device returns no data. Callers treat an empty string as a failed read.
        /// </summary>
        public string Read_Data(int Register_Address)  //perform read operation
        {
            string ReadData = "";
            byte[] Databuffer = String_To_DataBuffer("", Register_Address, READ_Flag);
            // The read asks for REGISTER_BYTE_LENGTH * 8 = 32 bits back after the 10-bit command
            // phase.
            byte[] out_data = myFTDI.Read_data(READ_BIT_LENGTH, Databuffer, REGISTER_BYTE_LENGTH * 8, MSB, VE, CS, READ_Flag, ADDED_CLOCK);

            if (out_data != null)
            {
                for (int i = 0; i < out_data.Length; i++)
                {
                    ReadData = ReadData + out_data[i].ToString("X2");
                }
            }

            return ReadData;

        }




    }
}
