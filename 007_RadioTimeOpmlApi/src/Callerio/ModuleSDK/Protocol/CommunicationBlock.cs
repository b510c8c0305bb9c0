/*
 * Represents one command block: either a server command with two 32-bit data words and a buffer to
 * send, or a terminal command parsed from received bytes. GetByteArray lays it out after the
 * header: the CRC at byte 14, the command at 15, Data1 at 16-19, Data2 at 20-23 and the buffer
 * from 24 on. FromByteData reads that layout back and checks the CRC with the same Helper.GetCRC8.
 */
using System;

namespace Callerio.ModuleSDK.Protocol
{
    public class CommunicationBlock : AbstractBlock
    {
        public ServerCmd? SCmd { get; private set; }
        public TerminalCmd? TCmd { get; private set; }
        public UInt32 Data1 { get; private set; }
        public UInt32 Data2 { get; private set; }
        public byte[] Buffer { get; private set; }

        private const byte BUFFER_START_INDEX = 0x18;

        public CommunicationBlock(BlockCmd blkCmd, byte encryption, UInt32 destID, UInt32 srcID,
            ServerCmd sCmd, UInt32 data1, UInt32 data2, byte[] buffer) : base(blkCmd, encryption, destID, srcID)
        {
            SCmd = sCmd;
            Data1 = data1;
            Data2 = data2;
            Buffer = buffer;
        }

        /// <summary>
        /// Without a given buffer, a single zero byte is used, so the block is at least 25 bytes
        /// long.
        /// </summary>
        public CommunicationBlock(BlockCmd blkCmd, byte encryption, UInt32 destID, UInt32 srcID,
            ServerCmd cmd, UInt32 data1, UInt32 data2) : this(blkCmd, encryption, destID, srcID,
            cmd, data1, data2, new byte[1])
        { }

        /// <summary>
        /// Only FromByteData calls this, so only parsed blocks carry a TerminalCmd, and their SCmd
        /// stays null.
        /// </summary>
        private CommunicationBlock(BlockCmd blkCmd, byte encryption, UInt32 destID, UInt32 srcID,
            TerminalCmd tCmd, UInt32 data1, UInt32 data2, byte[] buffer) : base(blkCmd, encryption, destID, srcID)
        {
            TCmd = tCmd;
            Data1 = data1;
            Data2 = data2;
            Buffer = buffer;
        }

        public override byte[] GetByteArray()
        {
            byte[] data = getByteArray(BUFFER_START_INDEX + Buffer.Length);

            // The CRC is computed from the properties rather than from the array, so it can be
            // written before the bytes it covers.
            data[14] = Helper.GetCRC8(this);
            if (SCmd != null) data[15] = (byte) SCmd;
            else data[15] = (byte) TCmd;

            // BitConverter gives the machine's byte order, while FromByteData reads these bytes
            // least significant first.
            byte[] tmp = BitConverter.GetBytes(Data1);
            data[16] = tmp[0];
            data[17] = tmp[1];
            data[18] = tmp[2];
            data[19] = tmp[3];

            tmp = BitConverter.GetBytes(Data2);
            data[20] = tmp[0];
            data[21] = tmp[1];
            data[22] = tmp[2];
            data[23] = tmp[3];

            Array.Copy(Buffer, 0, data, BUFFER_START_INDEX, Buffer.Length);

            return data;
        }

        /// <summary>
        /// Expects the layout Decompress returns: the header from index 0 and no start or end byte.
        /// Throws when byte 2 is not the protocol byte, or when the stored CRC differs from one
        /// recomputed over the parsed command, data and buffer. Bit 7 of the encryption byte is
        /// dropped, undoing the bit that getByteArray sets.
        /// </summary>
        public static CommunicationBlock FromByteData(byte[] data)
        {
            if (data[2] != 0x81)
                throw new Exception("Packet uses unknown protocol!");

            BlockCmd blkCmd = (BlockCmd) data[3];

            UInt32 srcID;
            UInt32 destID;
            addrFromRawData(data, out srcID, out destID);

            UInt32 data1 = ((UInt32) data[16]) | ((UInt32) data[17] << 8) | ((UInt32) data[18] << 16) | ((UInt32) data[19] << 24);
            UInt32 data2 = ((UInt32) data[20]) | ((UInt32) data[21] << 8) | ((UInt32) data[22] << 16) | ((UInt32) data[23] << 24);

            byte[] buffer = new byte[data.Length - BUFFER_START_INDEX];
            Array.Copy(data, BUFFER_START_INDEX, buffer, 0, data.Length - BUFFER_START_INDEX);

            CommunicationBlock block = new CommunicationBlock(blkCmd, (byte) (data[4] & 0b01111111),
                destID, srcID,
                (TerminalCmd) data[15],
                data1, data2, buffer);

            if (data[14] != Helper.GetCRC8(block))
                throw new Exception("CRC Error! Expacted " + data[14] + ", but was " + Helper.GetCRC8(block));

            return block;
        }
    }
}
