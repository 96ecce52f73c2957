// Stand-in for the FTDI USB-to-SPI adapter and the debug board behind it, neither of which is on
// these machines. It has one board, at port 0. The board is a plain file of 64 registers of 32
// bits that keep their values for the life of the process: a write frame stores its data bits in
// the addressed register, a read frame gives that register back. It computes nothing on its own.
namespace Agilent.NPITestbase.FTDIoperation
{
    public class FTDI_Op
    {
        private const int REGISTER_ADDRESS_BIT_LENGTH = 6;

        private static readonly uint[] registers = new uint[1 << REGISTER_ADDRESS_BIT_LENGTH];
        private bool isOpen;

        public FTDI_Op()
        {
        }

        /// <summary>
        /// Opens the link; returns 1 for port 0, where the one board is, else 0.
        /// </summary>
        public int Init_FDTIDevice(int first, int port)
        {
            isOpen = port == 0;
            return isOpen ? 1 : 0;
        }

        public void FDTI_close()
        {
            isOpen = false;
        }

        /// <summary>
        /// Frame: addedClock padding bits, 6 address bits, the R/W bit (0 = write), then the data bits.
        /// </summary>
        public void Send_data(int bitLength, byte[] buffer, int msb, int ve, int cs, int addedClock)
        {
            if (!isOpen)
                return;
            int address = (int)Bits(buffer, addedClock, REGISTER_ADDRESS_BIT_LENGTH);
            int dataStart = addedClock + REGISTER_ADDRESS_BIT_LENGTH + 1;
            if (Bits(buffer, dataStart - 1, 1) == 0)
                registers[address] = (uint)Bits(buffer, dataStart, bitLength - dataStart);
        }

        /// <summary>
        /// Returns the addressed register as readBitLength / 8 bytes, most significant first, or
        /// null while the link is closed.
        /// </summary>
        public byte[] Read_data(int writeBitLength, byte[] buffer, int readBitLength, int msb, int ve, int cs, int readFlag, int addedClock)
        {
            if (!isOpen)
                return null;
            uint value = registers[Bits(buffer, addedClock, REGISTER_ADDRESS_BIT_LENGTH)];
            byte[] data = new byte[readBitLength / 8];
            for (int i = 0; i < data.Length; i++)
                data[data.Length - i - 1] = (byte)(value >> (i * 8));
            return data;
        }

        // count bits of buffer from bit position start, position 0 being the top bit of byte 0.
        private static long Bits(byte[] buffer, int start, int count)
        {
            long value = 0;
            for (int i = start; i < start + count; i++)
                value = (value << 1) | (uint)((buffer[i / 8] >> (7 - i % 8)) & 1);
            return value;
        }
    }
}
