/*
 * Interprets reply blocks from a terminal and supplies the checksum and framing routines that the
 * block classes rely on. DecodedAnswer takes a CommunicationBlock that carries a TerminalCmd, as
 * those built by CommunicationBlock.FromByteData do. Depending on that command, it unpacks Data1,
 * Data2 and the buffer into nullable properties and leaves the ones that do not apply null.
 * Helper.GetCRC8 computes the checksum that CommunicationBlock writes and verifies at byte 14.
 * Helper.Compress wraps a raw block from GetByteArray in start and end bytes, escapes framing
 * bytes, collapses runs and writes the size into the first two bytes; Decompress checks and
 * reverses that.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using Callerio.ModuleSDK.Protocol;

namespace Callerio.ModuleSDK
{
    /// <summary>
    /// Read-only view of one terminal reply. Every property is set only in the constructor, and
    /// apart from TCmd and Data a property stays null unless the reply's command fills it.
    /// </summary>
    public class DecodedAnswer
    {
        public TerminalCmd TCmd { get; private set; }
        public uint? UserCount { get; private set; }
        public uint? FingerCount { get; private set; }
        public uint? UserID { get; private set; }
        public FingerID? Finger { get; private set; }
        public byte? RelayID { get; private set; }
        public uint? FingerSize { get; private set; }
        public DateTime? Time { get; private set; }
        /// <summary>
        /// Raw 32-bit value from a Ready reply whose buffer is exactly 4 bytes; it is kept packed
        /// and not split into user, finger and relay.
        /// </summary>
        public uint? LastUFR { get; private set; }
        public uint? Version { get; private set; }
        public String VersionString { get; private set; }
        public String Serial { get; private set; }
        /// <summary>
        /// One triple of three 32-bit values for each 12-byte record of a Check reply.
        /// </summary>
        public Tuple<uint, uint, uint>[] DBEntries { get; private set; }
        /// <summary>
        /// Bit indexes 0 to 9 that are set in a UserFingers reply's Data2.
        /// </summary>
        public byte[] FingerMask { get; private set; }
        public byte[] FingerRecord { get; private set; }
        public uint? BlockNr { get; private set; }
        public ulong? RFID { get; private set; }
        public SubCmdSdkMain? SubCmdSdk { get; private set; }
        public Attempt EnterAttempt { get; private set; }
        public uint? ErrorCode { get; private set; }
        /// <summary>
        /// The reply's raw buffer, kept for every command, including those that are not decoded.
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Throws for a value outside TerminalCmd, for a defined command without a case below, and
        /// for an SDKMain reply with any subcommand other than GetEnableRFID. A block built with a
        /// ServerCmd has a null TCmd, so reading .Value throws before any check.
        /// </summary>
        public DecodedAnswer(CommunicationBlock block)
        {
            TCmd = block.TCmd.Value;
            Data = block.Buffer;

            // FromByteData casts the raw command byte without a range check, so undefined values
            // are caught here before the switch.
            if (!Enum.IsDefined(typeof(TerminalCmd), block.TCmd))
                throw new Exception("Unknown TerminalCmd '" + block.TCmd + "'!");

            switch (block.TCmd)
            {
                case TerminalCmd.Ready:
                    // Ready continues into the Start case, so it also fills UserCount and
                    // FingerCount. LastUFR is read in the machine's byte order and only when the
                    // buffer is exactly 4 bytes.
                    if (Data.Length == 4)
                        LastUFR = BitConverter.ToUInt32(Data, 0);
                    goto case TerminalCmd.Start;

                case TerminalCmd.Start:
                    UserCount = block.Data1;
                    FingerCount = block.Data2;
                    break;

                case TerminalCmd.Enrolling:
                    addUserFingerRelay(block.Data1);
                    break;

                // An Enter reply is always recorded as successful, with its identity taken from
                // Data1 and no RFID.
                case TerminalCmd.Enter:
                    uint userID;
                    FingerID finger;
                    byte relayID;
                    getUserFingerRelay(block.Data1, out userID, out finger, out relayID);

                    bool success = true;
                    DateTime? time = decodeTime(block.Data2);
                    uint? userIDnull = userID;
                    FingerID? fingerNull = finger;
                    byte? relayidnull = relayID;
                    ulong? rfidnull = null;
                    // The coupling code and transaction ID come from buffer bytes 0-3 and 4-7 in
                    // the machine's byte order. Each stays null when the buffer is too short, and
                    // Attempt.Test later compares them with expected values.
                    uint? couplingCode = block.Buffer.Length >= 4 ? BitConverter.ToUInt32(block.Buffer, 0) : (uint?)null;
                    uint? transactionID = block.Buffer.Length >= 8 ? BitConverter.ToUInt32(block.Buffer, 4) : (uint?)null;

                    EnterAttempt = new Attempt(success, time, userIDnull, fingerNull, relayidnull, rfidnull, couplingCode, transactionID);
                    break;

                case TerminalCmd.BadFinger:
                    // When bit 1 of Data1 (value 2) is set and the buffer has at least 8 bytes,
                    // the first eight form the RFID, most significant byte first, unlike the
                    // BitConverter reads above. Bytes 00 00 00 00 12 34 56 78 give 0x12345678.
                    // Otherwise the failed attempt carries only its time.
                    if ((block.Data1 & 2) != 0 && !(block.Buffer.Length < 8))
                        EnterAttempt = new Attempt(false, decodeTime(block.Data2), null, null, null,
                            (ulong)block.Buffer[0] << 56 | (ulong)block.Buffer[1] << 48 | (ulong)block.Buffer[2] << 40 |
                            (ulong)block.Buffer[3] << 32 | (ulong)block.Buffer[4] << 24 | (ulong)block.Buffer[5] << 16 |
                            (ulong)block.Buffer[6] << 8 |(ulong)block.Buffer[7]);
                    else
                        EnterAttempt = new Attempt(false, decodeTime(block.Data2), null, null, null);
                    break;

                // Both enrollment outcomes fill the same fields; only TCmd tells them apart.
                case TerminalCmd.Enrolled:
                case TerminalCmd.EnrollError:
                    addUserFingerRelay(block.Data1);
                    Time = decodeTime(block.Data2);
                    break;

                case TerminalCmd.Error:
                    ErrorCode = block.Data1;
                    Time = decodeTime(block.Data2);
                    break;

                case TerminalCmd.UserFingers:
                    var fingerMask = new List<byte>();
                    UserID = block.Data1;
                    var fingerMaskraw = block.Data2;
                    // Each set bit among the low 10 bits of Data2 adds its index, lowest first,
                    // and higher bits are ignored. Data2 = 0b10_0000_0101 gives the mask {0, 2,
                    // 9}.
                    for (byte i = 0; i < 10; i++)
                    {
                        if ((fingerMaskraw & 1) == 1)
                            fingerMask.Add(i);
                        fingerMaskraw = fingerMaskraw >> 1;
                    }
                    FingerMask = fingerMask.ToArray();
                    break;

                case TerminalCmd.FingerSize:
                    addUserFingerRelay(block.Data1);
                    FingerSize = block.Data2;
                    break;

                case TerminalCmd.FingerRecord:
                    addUserFingerRelay(block.Data1);
                    BlockNr = block.Data2;
                    FingerRecord = block.Buffer;
                    break;

                case TerminalCmd.VersionModule:
                    Version = block.Data1;
                    VersionString = string.Format("{0}.{1:00}.{2:00}.{3:00}",
                         block.Data1 / 1000000, block.Data1 / 10000 % 100, block.Data1 / 100 % 100, block.Data1 % 100);
                    int nullPos;
                    // Finds the first zero byte. The serial is the ASCII text before it, or the
                    // whole buffer when there is no zero byte, and an empty buffer gives an empty
                    // serial.
                    for (nullPos = 0; nullPos < block.Buffer.Length && block.Buffer[nullPos] != 0; nullPos++) ;
                    Serial = Encoding.ASCII.GetString(block.Buffer).Substring(0, nullPos);
                    break;

                case TerminalCmd.Check:
                    // A buffer that is not a whole number of 12-byte records leaves DBEntries null
                    // instead of throwing. An empty buffer passes and gives an empty array.
                    if (block.Buffer.Length % 12 != 0)
                        break;

                    DBEntries = new Tuple<uint, uint, uint>[block.Buffer.Length / 12];
                    for (int i = 0; i < DBEntries.Length; i++)
                    {
                        // Record i spans bytes 12*i to 12*i+11, read as three 32-bit values in the
                        // machine's byte order; a 24-byte buffer gives two entries.
                        DBEntries[i] = new Tuple<uint, uint, uint>(BitConverter.ToUInt32(block.Buffer, 12 * i), BitConverter.ToUInt32(block.Buffer, 12 * i + 4), BitConverter.ToUInt32(block.Buffer, 12 * i + 8));
                    }
                    break;

                case TerminalCmd.SDKMain:
                    SubCmdSdk = (SubCmdSdkMain)block.Data1;
                    switch ((SubCmdSdkMain)block.Data1)
                    {
                        case SubCmdSdkMain.GetEnableRFID:
                            // The user ID sits above the low 8 bits of Data2, as in the packed
                            // Data1 layout. The RFID is built from the first 8 buffer bytes, most
                            // significant first.
                            UserID = block.Data2 >> 8;
                            RFID =
                                (ulong)block.Buffer[0] << 56 | (ulong)block.Buffer[1] << 48 |
                                (ulong)block.Buffer[2] << 40 | (ulong)block.Buffer[3] << 32 |
                                (ulong)block.Buffer[4] << 24 | (ulong)block.Buffer[5] << 16 |
                                (ulong)block.Buffer[6] << 8 | block.Buffer[7];
                            break;

                        default:
                            throw new Exception("Unexpacted SdkMainCmd " + (SubCmdSdkMain)block.Data1 + "!");
                    }
                    break;

                case TerminalCmd.IOState:
                    // An input-state report becomes an IOAttempt, which reports itself as
                    // successful with no identity; Data1 becomes its input mask.
                    EnterAttempt = new IOAttempt(block.Data1, decodeTime(block.Data2));
                    break;


                //Diese Komandos werden noch nicht verwendet, man kann einfach behandeln:
                case TerminalCmd.History:
                // These commands are accepted without decoding, so only TCmd and Data are set.
                case TerminalCmd.LogCode:
                case TerminalCmd.EnterNoOpen:
                case TerminalCmd.SetRelay:
                    break;

                // Reached only for a defined TerminalCmd that has no case above.
                default:
                    throw new Exception("Unknown TerminalCmd " + block.TCmd + "!");
            }
        }

        /// <summary>
        /// Splits a packed value and stores all three parts on this instance. The enrollment and
        /// finger-data replies use it; Enter calls getUserFingerRelay directly because it builds an
        /// Attempt instead.
        /// </summary>
        private void addUserFingerRelay(uint rawUFR)
        {
            uint userID;
            FingerID finger;
            byte relayID;
            getUserFingerRelay(rawUFR, out userID, out finger, out relayID);
            UserID = userID;
            Finger = finger;
            RelayID = relayID;
        }

        /// <summary>
        /// decodes a given module-time and returns the resulting <c>DateTime?</c>
        /// </summary>
        /// <param name="rawTime">module-time to decode</param>
        /// <returns>returns the decoded <c>DateTime?</c></returns>
        public static DateTime? decodeTime(uint rawTime)
        {
            // Zero means no time and gives null. Field values that DateTime rejects also give null
            // instead of throwing: month 0 or 13-15, day 0 or past the month's end, or seconds of
            // the day of 86400 or more, which yield an hour of 24 or more.
            if (rawTime == 0)
                return null;

            try
            {
                // Layout: bits 26-31 year after 2000, bits 22-25 month, bits 17-21 day, low 17
                // bits seconds of the day; e.g. 3661 in the low bits gives 01:01:01.
                return new DateTime(((Int32)rawTime >> 26 & 0b111111) + 2000, (Int32)rawTime >> 22 & 0b1111,
                (Int32)rawTime >> 17 & 0b11111, (Int32)(rawTime & 0x1ffff) / 3600,
                (Int32)((rawTime & 0x1ffff) / 60) % 60, (Int32)(rawTime & 0x1ffff) % 60);
            } catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        /// <summary>
        /// Bits 8-31 hold the user ID, bits 4-7 the finger and bits 0-3 the relay, so 0x00012345
        /// gives user 0x123 (291), finger 4 and relay 5. A finger code that FingerID does not
        /// define becomes FingerID.Undefined.
        /// </summary>
        private static void getUserFingerRelay(uint rawUFR, out uint userID, out FingerID finger, out byte relayID)
        {
            userID = rawUFR >> 8;
            finger = (FingerID)(byte)(rawUFR >> 4 & 0b1111);
            if (!Enum.IsDefined(typeof(FingerID), finger)) finger = FingerID.Undefined;
            relayID = (byte)(rawUFR & 0b1111);
        }
    }

    /// <summary>
    /// Stateless helpers for the block checksum and for framing blocks on the wire.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Lookup table for the byte-wise CRC in GetCRC8; each step indexes it with the running
        /// value XOR the next byte.
        /// </summary>
        private static readonly byte[] crc8Table =
        {
            0x00, 0x85, 0x8F, 0x0A, 0x9B, 0x1E, 0x14, 0x91, 0xB3, 0x36, 0x3C, 0xB9, 0x28, 0xAD, 0xA7, 0x22,
            0xE3, 0x66, 0x6C, 0xE9, 0x78, 0xFD, 0xF7, 0x72, 0x50, 0xD5, 0xDF, 0x5A, 0xCB, 0x4E, 0x44, 0xC1,
            0x43, 0xC6, 0xCC, 0x49, 0xD8, 0x5D, 0x57, 0xD2, 0xF0, 0x75, 0x7F, 0xFA, 0x6B, 0xEE, 0xE4, 0x61,
            0xA0, 0x25, 0x2F, 0xAA, 0x3B, 0xBE, 0xB4, 0x31, 0x13, 0x96, 0x9C, 0x19, 0x88, 0x0D, 0x07, 0x82,
            0x86, 0x03, 0x09, 0x8C, 0x1D, 0x98, 0x92, 0x17, 0x35, 0xB0, 0xBA, 0x3F, 0xAE, 0x2B, 0x21, 0xA4,
            0x65, 0xE0, 0xEA, 0x6F, 0xFE, 0x7B, 0x71, 0xF4, 0xD6, 0x53, 0x59, 0xDC, 0x4D, 0xC8, 0xC2, 0x47,
            0xC5, 0x40, 0x4A, 0xCF, 0x5E, 0xDB, 0xD1, 0x54, 0x76, 0xF3, 0xF9, 0x7C, 0xED, 0x68, 0x62, 0xE7,
            0x26, 0xA3, 0xA9, 0x2C, 0xBD, 0x38, 0x32, 0xB7, 0x95, 0x10, 0x1A, 0x9F, 0x0E, 0x8B, 0x81, 0x04,
            0x89, 0x0C, 0x06, 0x83, 0x12, 0x97, 0x9D, 0x18, 0x3A, 0xBF, 0xB5, 0x30, 0xA1, 0x24, 0x2E, 0xAB,
            0x6A, 0xEF, 0xE5, 0x60, 0xF1, 0x74, 0x7E, 0xFB, 0xD9, 0x5C, 0x56, 0xD3, 0x42, 0xC7, 0xCD, 0x48,
            0xCA, 0x4F, 0x45, 0xC0, 0x51, 0xD4, 0xDE, 0x5B, 0x79, 0xFC, 0xF6, 0x73, 0xE2, 0x67, 0x6D, 0xE8,
            0x29, 0xAC, 0xA6, 0x23, 0xB2, 0x37, 0x3D, 0xB8, 0x9A, 0x1F, 0x15, 0x90, 0x01, 0x84, 0x8E, 0x0B,
            0x0F, 0x8A, 0x80, 0x05, 0x94, 0x11, 0x1B, 0x9E, 0xBC, 0x39, 0x33, 0xB6, 0x27, 0xA2, 0xA8, 0x2D,
            0xEC, 0x69, 0x63, 0xE6, 0x77, 0xF2, 0xF8, 0x7D, 0x5F, 0xDA, 0xD0, 0x55, 0xC4, 0x41, 0x4B, 0xCE,
            0x4C, 0xC9, 0xC3, 0x46, 0xD7, 0x52, 0x58, 0xDD, 0xFF, 0x7A, 0x70, 0xF5, 0x64, 0xE1, 0xEB, 0x6E,
            0xAF, 0x2A, 0x20, 0xA5, 0x34, 0xB1, 0xBB, 0x3E, 0x1C, 0x99, 0x93, 0x16, 0x87, 0x02, 0x08, 0x8D
        };

        /// <summary>
        /// Covers the command byte, then Data1 and Data2 least significant byte first, then the
        /// buffer, matching the layout FromByteData reads from byte 15 on. The header and byte 14
        /// are not included. SCmd is used when set, so a block built to send is summed over its
        /// server command and a parsed one over its terminal command.
        /// </summary>
        public static byte GetCRC8(CommunicationBlock block)
        {
            byte crc = 0;
            if (block.SCmd.HasValue)
                crc = crc8Table[crc ^ (byte)block.SCmd.Value];
            else
                crc = crc8Table[crc ^ (byte)block.TCmd.Value];
            crc = crc8Table[crc ^ (byte)(block.Data1)];
            crc = crc8Table[crc ^ (byte)(block.Data1 >> 8)];
            crc = crc8Table[crc ^ (byte)(block.Data1 >> 16)];
            crc = crc8Table[crc ^ (byte)(block.Data1 >> 24)];
            crc = crc8Table[crc ^ (byte)(block.Data2)];
            crc = crc8Table[crc ^ (byte)(block.Data2 >> 8)];
            crc = crc8Table[crc ^ (byte)(block.Data2 >> 16)];
            crc = crc8Table[crc ^ (byte)(block.Data2 >> 24)];
            foreach (byte singleByte in block.Buffer)
                crc = crc8Table[crc ^ singleByte];
            return crc;
        }

        /// <summary>
        /// Expects a raw block from GetByteArray. The first 14 header bytes are copied unescaped
        /// right after the start byte, and everything from index 14 on is encoded. The result is
        /// the start byte, the header, the encoded body and the end byte, with the header's first
        /// two bytes overwritten by the size.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            int dataStart = 14;

            MemoryStream output = new MemoryStream();

            output.WriteByte(AbstractBlock.BlockStartByte);
            output.Write(data, 0, dataStart);

            for (int i = dataStart; i < data.Length; i++)
            {
                // Start, end and escape bytes in the body are escaped even when they appear alone.
                // The escape byte is followed by a code whose top two bits name the byte (0x40
                // start, 0x80 end, 0xC0 escape) and whose low six bits count the run, up to 63.
                // For example, two start bytes become 0x3F 0x42.
                if (data[i] == AbstractBlock.BlockStartByte || data[i] == AbstractBlock.BlockEndByte || data[i] == AbstractBlock.BlockEscapeByte)
                {
                    byte reCount = 1;
                    while (i + reCount < data.Length &&
                        data[i + reCount] == data[i] &&
                        reCount < 0x3F) //0b0011_1111 (Bit8&7 sind der Typ (aktuell = 0), Bit6-1 die Länge)
                        reCount++;
                    output.WriteByte(AbstractBlock.BlockEscapeByte);

                    switch (data[i])
                    {
                        case AbstractBlock.BlockStartByte:
                            output.WriteByte((byte)(reCount | 0x40)); //0b0100_0000
                            break;
                        case AbstractBlock.BlockEndByte:
                            output.WriteByte((byte)(reCount | 0x80)); //0b1000_0000
                            break;
                        case AbstractBlock.BlockEscapeByte:
                            output.WriteByte((byte)(reCount | 0xC0)); //0b1100_0000
                            break;
                    }
                    // Moves to the last byte of the run so that the loop's i++ steps past it.
                    i += reCount - 1;
                }
                else if (i + 3 < data.Length &&
                        data[i + 1] == data[i] &&
                        data[i + 2] == data[i] &&
                        data[i + 3] == data[i])
                {
                    // Any other byte repeated at least four times becomes the escape byte, a count
                    // with top bits 00 (at most 63) and then the byte. Six 0x55 bytes become 0x3F
                    // 0x06 0x55; shorter runs are copied as they are.
                    byte reCount = 4;
                    while (i + reCount < data.Length &&
                        data[i] == data[i + reCount] &&
                        reCount < 0x3F)
                        reCount++;
                    output.WriteByte(AbstractBlock.BlockEscapeByte);
                    output.WriteByte(reCount);
                    output.WriteByte(data[i]);
                    i += reCount - 1;
                }
                else
                    output.WriteByte(data[i]);
            }

            output.WriteByte(AbstractBlock.BlockEndByte);

            byte[] res = output.ToArray();
            // The size excludes the start and end bytes. Its low six bits go to bits 2-7 of byte
            // 1, with bits 0-1 set to 01, and its next six bits go to byte 2 with 0x20 added. A
            // size of 100 gives 0x91 and 0x21, which Decompress reads back as 100.
            res[1] = (byte)(((res.Length - 2) << 2) | 0b01);
            res[2] = (byte)((((res.Length - 2) >> 6) & 0b0011_1111) | 0b0010_0000);

            return res;
        }

        /// <summary>
        /// Reverses Compress and returns the unframed block, whose first two bytes still hold the
        /// size code rather than the zeros GetByteArray left there. It throws, in this order, on
        /// bad size marker bits, a size that does not match the length, a wrong start byte, and a
        /// wrong end byte, which is checked only after decoding.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            int dataStart = 15;
            // Bits 0-1 of byte 1 must be 01 and the top three bits of byte 2 must be 001, as
            // Compress writes them.
            int compresstype = ((data[2] << 8) | data[1]) & (0b1110_0000_0000_0011);
            if (compresstype != 0b0010_0000_0000_0001)
                throw new Exception("Size entry of received block is bad encoded!");
            int blockSize = ((data[2] & 0b1_1111) << 8 | data[1]) >> 2;
            if (blockSize != data.Length - 2)
                throw new Exception("Received block has wrong size entry! Expacted " + (data.Length - 2) + ", but was " + blockSize);

            MemoryStream output = new MemoryStream();

            if (data[0] != AbstractBlock.BlockStartByte)
                throw new Exception(String.Format("Block has wrong start byte: expected {0:X}, got {1:X}", AbstractBlock.BlockStartByte, data[0]));
            // Copies the 14 header bytes that follow the start byte; decoding then runs from index
            // 15 up to, but not including, the final byte.
            output.Write(data, 1, dataStart - 1);

            for (int i = dataStart; i < data.Length - 1; i++)
            {
                if (data[i] == AbstractBlock.BlockEscapeByte)
                {
                    i++;
                    // The top two bits of the code select the case. With 00, the next byte is
                    // repeated count times and consumed; 0x40, 0x80 and 0xC0 repeat the start, end
                    // or escape byte and take no extra byte.
                    switch (data[i] & 0b1100_0000)
                    {
                        case 0x00:
                            int count = data[i] & 0b0011_1111;
                            i++;
                            for (int j = 0; j < count; j++)
                                output.WriteByte(data[i]);
                            break;

                        case 0x40:
                            count = data[i] & 0b0011_1111;
                            for (int j = 0; j < count; j++)
                                output.WriteByte(AbstractBlock.BlockStartByte);
                            break;

                        case 0x80:
                            count = data[i] & 0b0011_1111;
                            for (int j = 0; j < count; j++)
                                output.WriteByte(AbstractBlock.BlockEndByte);
                            break;

                        case 0xC0:
                            count = data[i] & 0b0011_1111;
                            for (int j = 0; j < count; j++)
                                output.WriteByte(AbstractBlock.BlockEscapeByte);
                            break;
                    }
                }
                else
                    output.WriteByte(data[i]);
            }

            if (data[data.Length - 1] != AbstractBlock.BlockEndByte)
                throw new Exception(String.Format("Block has wrong end byte: expected {0:X}, got {1:X}", AbstractBlock.BlockEndByte, data[data.Length - 1]));

            return output.ToArray();
        }
    }
}
