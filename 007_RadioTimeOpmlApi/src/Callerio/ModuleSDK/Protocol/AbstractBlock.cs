/*
 * Base for protocol blocks that builds and parses the 14-byte header they share: two size bytes,
 * the protocol byte, the block command, encryption, a flag byte, and the destination and source
 * IDs. Subclasses call getByteArray to get a sized array with the header filled and write their
 * own fields from index 14 on. When parsing, they call addrFromRawData to recover the IDs.
 */
using System;

namespace Callerio.ModuleSDK.Protocol
{
    public abstract class AbstractBlock
    {
        /// <summary>
        /// Written at byte 2; CommunicationBlock.FromByteData rejects any other value there.
        /// </summary>
        private const byte protocol = 0x81;
        private BlockCmd blockCmd;
        private byte encryption;
        private UInt32 destID;
        private UInt32 srcID;

        internal const byte BlockStartByte = 0x02;
        internal const byte BlockEndByte  = 0x03;
        internal const byte BlockEscapeByte = 0x3F;

        public abstract byte[] GetByteArray();

        internal AbstractBlock(BlockCmd blockCmd, byte encryption, UInt32 destID, UInt32 srcID)
        {
            this.blockCmd = blockCmd;
            this.encryption = encryption;
            this.destID = destID;
            this.srcID = srcID;
        }

        public BlockCmd BlockCmd
        { get { return blockCmd; } }
        public UInt32 DestID
        { get { return destID; } }
        public UInt32 SrcID
        { get { return srcID; } }

        /// <summary>
        /// Bytes 0 and 1 stay zero for Helper.Compress to fill with the size. Bytes 4, 5, 6-8 and
        /// 10-12 always have bit 7 set, so they can never equal the start, end or escape byte (all
        /// below 0x80), which matters because Compress copies the header unescaped.
        /// </summary>
        protected byte[] getByteArray(int size)
        {
            byte[] data = new byte[size];

            data[0] = 0x00;
            data[1] = 0x00;
            data[2] = protocol;
            data[3] = (byte)blockCmd;
            data[4] = (byte)(encryption | 0x80);
            data[5] = (byte)(0x80
                | ((((destID & 0x00800000) != 0) ? (byte)(1 << 5) : (byte)0x00))
                | ((((destID & 0x00008000) != 0) ? (byte)(1 << 4) : (byte)0x00))
                | ((((destID & 0x00000080) != 0) ? (byte)(1 << 3) : (byte)0x00))
                | ((((srcID  & 0x00800000) != 0) ? (byte)(1 << 2) : (byte)0x00))
                | ((((srcID  & 0x00008000) != 0) ? (byte)(1 << 1) : (byte)0x00))
                | ((((srcID  & 0x00000080) != 0) ? (byte)(1 << 0) : (byte)0x00)));
            // IDs are stored least significant byte first. Bit 7 of their three low bytes is
            // forced to 1 here, its real value is kept in byte 5, and it is restored on reading.
            data[ 6] = (byte)(destID | 0x80);
            data[ 7] = (byte)(destID >>  8 | 0x80);
            data[ 8] = (byte)(destID >> 16 | 0x80);
            data[ 9] = (byte)(destID >> 24);
            data[10] = (byte)(srcID  | 0x80);
            data[11] = (byte)(srcID  >>  8 | 0x80);
            data[12] = (byte)(srcID  >> 16 | 0x80);
            data[13] = (byte)(srcID  >> 24);

            return data;
        }

        /// <summary>
        /// The source ID comes first among the out parameters. A destID of 0x85 is written as byte
        /// 0x85 with flag bit 3 set and reads back as 0x85; 0x05 is also written as 0x85, but
        /// without the flag, and reads back as 0x05.
        /// </summary>
        protected static void addrFromRawData(byte[] data, out UInt32 srcID, out UInt32 destID)
        {
            destID = ((UInt32)data[ 6])        | ((UInt32)data[ 7] <<  8)
                   | ((UInt32)data[ 8] << 16)  | ((UInt32)data[ 9] << 24);
            destID = destID & 0xFF7F7F7F;
            destID = destID | ((data[5] & 1 << 5) == 0 ? (UInt32)0x00000000 : (UInt32)0x00800000);
            destID = destID | ((data[5] & 1 << 4) == 0 ? (UInt32)0x00000000 : (UInt32)0x00008000);
            destID = destID | ((data[5] & 1 << 3) == 0 ? (UInt32)0x00000000 : (UInt32)0x00000080);

            srcID  = ((UInt32)data[10])        | ((UInt32)data[11] <<  8)
                   | ((UInt32)data[12] << 16)  | ((UInt32)data[13] << 24);
            srcID  = srcID & 0xFF7F7F7F;
            srcID  = srcID  | ((data[5] & 1 << 2) == 0 ? (UInt32)0x00000000 : (UInt32)0x00800000);
            srcID  = srcID  | ((data[5] & 1 << 1) == 0 ? (UInt32)0x00000000 : (UInt32)0x00008000);
            srcID  = srcID  | ((data[5] & 1 << 0) == 0 ? (UInt32)0x00000000 : (UInt32)0x00000080);
        }
    }
}
