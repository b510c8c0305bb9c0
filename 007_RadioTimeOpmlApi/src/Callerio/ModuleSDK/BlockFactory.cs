/*
 * Builds the command blocks for the device protocol, each as a ShortBlock or a CommunicationBlock,
 * which are the types API.Send accepts. Each builder fixes a BlockCmd, a ServerCmd code and two
 * 32-bit arguments, and some also attach a data array. The constructors take the target address
 * before the source address, which is the reverse of the method parameters. Finger-related
 * overloads pack a user ID, a finger and a relay into one UFR word and then delegate to the
 * overload that takes UFR directly. The only shared state is a Random used to draw transaction
 * IDs.
 */
using System;
using Callerio.ModuleSDK.Protocol;

namespace Callerio.ModuleSDK
{
    public static class BlockFactory
    {
        #region Identify

        public static ShortBlock GetStartIdentifyBlock(uint sourceAddress)
        {
            // Passes 0 as the target address. The overload that takes targetAddress addresses a
            // specific device instead.
            return new ShortBlock(BlockCmd.StartIdentify, 0, 0, sourceAddress);
        }

        public static ShortBlock GetIdentifyBlock(uint sourceAddress)
        {
            return new ShortBlock(BlockCmd.Identify, 0, 0, sourceAddress);
        }

        public static ShortBlock GetIdentifyBlock(uint sourceAddress,uint targetAddress)
        {
            return new ShortBlock(BlockCmd.Identify, 0, targetAddress, sourceAddress);
        }
        #endregion

        public static ShortBlock GetResetComBlock(uint sourceAddress, uint targetAddress)
        {
            // Short blocks carry only a command and the two addresses, with no server command or
            // arguments.
            return new ShortBlock(BlockCmd.Reset, 0, targetAddress, sourceAddress);
        }

        public static ShortBlock GetShortRequestBlock(uint sourceAddress, uint targetAddress)
        {
            return new ShortBlock(BlockCmd.Short, 0, targetAddress, sourceAddress);
        }

        #region Enroll

        public static CommunicationBlock GetEnrollBlock(uint sourceAddress, uint targetAddress, uint userID, FingerID finger, byte relayID, TimeSpan timeout)
        {
            // The UFR word puts userID in bits 8 and up, the finger byte shifted left by 4, and
            // the low four bits of relayID. For example, userID 5, finger 3 and relay 1 give
            // 0x531.
            return GetEnrollBlock(sourceAddress, targetAddress, (userID << 8) | ((UInt32)(byte)finger << 4) | (relayID & 0xFu), timeout);
        }

        public static CommunicationBlock GetGetFingerSizeBlock(uint sourceAddress, uint targetAddress, uint userID, FingerID finger, byte relayID)
        {
            return GetGetFingerSizeBlock(sourceAddress, targetAddress, (userID << 8) | ((UInt32)(byte)finger << 4) | (relayID & 0xFu));
        }

        public static CommunicationBlock GetDeleteFingerBlock(uint sourceAddress, uint targetAddress, uint userID, FingerID finger, byte relayID)
        {
            return GetDeleteFingerBlock(sourceAddress, targetAddress, (userID << 8) | ((UInt32)(byte)finger << 4) | (relayID & 0xFu));
        }

        public static CommunicationBlock GetGetFingerBlock(uint sourceAddress, uint targetAddress, uint userID, FingerID finger, byte relayID, uint blockNr)
        {
            return GetGetFingerBlock(sourceAddress, targetAddress, (userID << 8) | ((UInt32)(byte)finger << 4) | (relayID & 0xFu), blockNr);
        }

        public static CommunicationBlock GetEnrollBlock(uint sourceAddress, uint targetAddress, uint UFR, TimeSpan timeout)
        {
            // The timeout becomes whole milliseconds in the second argument, so 1.5 s is sent as
            // 1500.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x28, UFR, (uint)timeout.TotalMilliseconds);
        }
        #endregion

        public static CommunicationBlock GetGetUserFingersBlock(uint sourceAddress, uint targetAddress, uint userID)
        {
            // Takes the plain user ID rather than a packed UFR word.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x26, userID, 0);
        }

        public static CommunicationBlock GetDatabaseCheckBlock(uint sourceAddress, uint targetAddress, uint blockNr)
        {
            // The block number goes in the second argument, and the first argument is 0.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x0F, 0, blockNr);
        }

        public static CommunicationBlock GetGetFingerSizeBlock(uint sourceAddress, uint targetAddress, uint UFR)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x30, UFR, 0);
        }

        public static CommunicationBlock GetDeleteFingerBlock(uint sourceAddress, uint targetAddress, uint UFR)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x27, UFR, 0);
        }

        public static CommunicationBlock GetGetFingerBlock(uint sourceAddress, uint targetAddress, uint UFR, uint blockNr)
        {
            // UFR is the first argument and blockNr the second, which lets a caller fetch a
            // finger's data one block at a time.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x31, UFR, blockNr);
        }

        public static CommunicationBlock GetAddFingerBlock(uint sourceAddress, uint targetAddress, uint UFR, uint blockNr, byte[] data)
        {
            // The same argument layout as GetGetFingerBlock, plus the data payload for this block
            // number.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x2F, UFR, blockNr, data);
        }

        public static CommunicationBlock GetGetRFIDBlock(uint sourceAddress, uint targetAddress, uint UFR)
        {
            // The read, enroll and set RFID builders all use ServerCmd 0x04. The first argument
            // (0, 2 or 1) tells them apart, and UFR goes in the second argument.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x04, 0, UFR);
        }

        public static CommunicationBlock GetEnrollRFIDBlock(uint sourceAddress, uint targetAddress, uint UFR)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x04, 2, UFR);
        }

        public static CommunicationBlock GetSetRFIDBlock(uint sourceAddress, uint targetAddress, uint UFR, UInt64 RFID)
        {
            // Reverses the byte order of the 64-bit value, so 0x0102030405060708 becomes
            // 0x0807060504030201. On a little-endian machine, BitConverter.GetBytes then yields
            // the original value most significant byte first.
            UInt64 rfid = ((RFID & 0xFF00000000000000) >> 56) +
                ((RFID & 0x00FF000000000000) >> 40) +
                ((RFID & 0x0000FF0000000000) >> 24) +
                ((RFID & 0x000000FF00000000) >> 8) +
                ((RFID & 0x00000000FF000000) << 8) +
                ((RFID & 0x0000000000FF0000) << 24) +
                ((RFID & 0x000000000000FF00) << 40) +
                ((RFID & 0x00000000000000FF) << 56);
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x04, 1, UFR, BitConverter.GetBytes(rfid));
        }

        public static CommunicationBlock GetSetRelayBlock(uint sourceAddress, uint targetAddress, bool on)
        {
            // The first argument is 0x100 to switch on and 0 to switch off, and the second
            // argument is unused.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x2A, (uint)(on ? 0x100 : 0x000), 0);
        }
        public static CommunicationBlock GetSetRelayBlock(uint sourceAddress, uint targetAddress, TimeSpan pulseDuration)
        {
            // The pulse overload uses 0x200 with the duration in whole milliseconds, truncated.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x2A, 0x200, (uint)pulseDuration.TotalMilliseconds);
        }
        
        public static CommunicationBlock GetDeleteAllEncryptionBlock(uint sourceAddress, uint targetAddress)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x00, 0, 0);
        }

        public static CommunicationBlock GetClearDatabaseBlock(uint sourceAddress, uint targetAddress)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x25, 0, 0);
        }

        /// <summary>
        /// Used only by the GetGetStateBlock overload that returns a transaction ID.
        /// </summary>
        private static Random tansactionIdSource = new Random();
        public static CommunicationBlock GetGetStateBlock(uint sourceAddress, uint targetAddress, bool alive)
        {
            // The alive flag picks the block command, 0xC0 when true and 0x80 when false. The
            // other GetGetState variants choose it the same way.
            return new CommunicationBlock((alive ? (BlockCmd)0xC0 : (BlockCmd)0x80), 0, targetAddress, sourceAddress, (ServerCmd)0x22, 0, 0);
        }

        /// <summary>
        /// Returns device state and (if available) last match information
        /// </summary>
        public static CommunicationBlock GetGetStateBlock_V2(uint sourceAddress, uint targetAddress, bool alive)
        {
            // The same as GetGetStateBlock, except that the second argument is 1 instead of 0.
            return new CommunicationBlock((alive ? (BlockCmd)0xC0 : (BlockCmd)0x80), 0, targetAddress, sourceAddress, (ServerCmd)0x22, 0, 1u);
        }

        /// <summary>
        /// Returns device state and (if available) last match information with the given transcationID
        /// </summary>
        public static CommunicationBlock GetGetStateBlock(uint sourceAddress, uint targetAddress, bool alive, out uint transactionID)
        {
            // Random.Next never returns a negative number, so the ID lies in 0 to int.MaxValue -
            // 1. The caller can use it to match a reply.
            transactionID = (uint)tansactionIdSource.Next();
            return new CommunicationBlock((alive ? (BlockCmd)0xC0 : (BlockCmd)0x80), 0, targetAddress, sourceAddress, (ServerCmd)0x22, transactionID, 0);
        }

        public static CommunicationBlock GetSetStateNormalBlock(uint sourceAddress, uint targetAddress, uint buffersize)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x23, buffersize, 0);
        }

        public static CommunicationBlock GetSetStateNormalBlock(uint sourceAddress, uint targetAddress, uint buffersize, bool trippleEnrolement)
        {
            // Without the flag the second argument is 0x20, and with it the argument is
            // 0x10000021.
            uint i0 = 0x20;
            if (trippleEnrolement) i0 |= 0x10000001;
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x23, buffersize, i0);
        }

        public static CommunicationBlock GetRebootBlock(uint sourceAddress, uint targetAddress)
        {
            // Uses BlockCmd.NoAnswer, as the LED builders do.
            return new CommunicationBlock(BlockCmd.NoAnswer, 0, targetAddress, sourceAddress, (ServerCmd)0x64, 0, 0);
        }

        /// <summary>
        /// Set the state LED signals
        /// </summary>
        /// <param name="duration">0 feeds the LS</param>
        public static CommunicationBlock GetSetLEDBlock(uint sourceAddress, uint targetAddress, LEDSignal color, TimeSpan duration)
        {
            // The duration is multiplied by 100 before sending, so 1.5 s becomes 150000. Any
            // duration that rounds down to zero is sent as uint.MaxValue.
            uint durationMs = (uint)(duration.TotalMilliseconds * 100);
            if (durationMs == 0) durationMs = uint.MaxValue;
            return new CommunicationBlock(BlockCmd.NoAnswer, 0, targetAddress, sourceAddress, (ServerCmd)0x4B, (uint)color.Signal, durationMs);
        }
        /// <summary>
        /// Set the state LED signals
        /// </summary>
        /// <param name="duration">0 feeds the LS</param>
        public static CommunicationBlock GetSetLEDBlock(uint sourceAddress, uint targetAddress, LEDState left, LEDState right, TimeSpan duration)
        {
            uint durationMs = (uint)(duration.TotalMilliseconds * 100);
            if (durationMs == 0) durationMs = uint.MaxValue;
            // If the left/right pair has no matching signal, the block falls back to
            // LEDSignal.Off_Off.
            LEDSignal? signal = LEDSignal.FromLEDStates(left, right);

            return new CommunicationBlock(BlockCmd.NoAnswer, 0, targetAddress, sourceAddress, (ServerCmd)0x4B, (uint)(signal.HasValue ? signal.Value.Signal : LEDSignal.Off_Off.Signal), durationMs);
        }
        public static CommunicationBlock GetSyncTimeBlock(uint sourceAddress, uint targetAddress, DateTime time)
        {
            // Packs the year minus 2000 into bits 26 and up, the month into bits 22–25 and the day
            // into bits 17–21, with seconds since midnight in the low 17 bits. For example,
            // 01:02:03 gives 3723. The addition binds tighter than the shifts and ORs.
            UInt32 timebuff = (UInt32)((time.Year - 2000) << 26 | time.Month << 22 | time.Day << 17 | time.Hour * 3600 + time.Minute * 60 + time.Second);
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x21, timebuff, 0);
        }

        public static CommunicationBlock GetSetCouplingCodeBlock(uint sourceAddress, uint targetAddress, uint couplingCode)
        {
            // The coupling code goes in the data array in BitConverter's platform byte order, and
            // the first argument is fixed at 0x124.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x39, 0x124, 0, BitConverter.GetBytes(couplingCode));
        }

        public static CommunicationBlock GetGetVersionBlock(uint sourceAddress, uint targetAddress)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x05, 0xFFFF0000, 0);
        }

        public static CommunicationBlock GetSetBaudrateBlock(uint sourceAddress, uint targetAddress, uint baud)
        {
            // The baud value is passed as it is, so this method does not reconfigure the local
            // serial port.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x32, baud, 0);
        }

        public static CommunicationBlock GetSetDeveloperIDBlock(uint sourceAddress, uint targetAddress, uint id)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x3B, id, 0);
        }

        public static AbstractBlock GetGetModuleParamBlock(uint sourceAddress, uint targetAddress)
        {
            // Returns AbstractBlock, as do the download, check and execute builders, so callers
            // see only the base type.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x38, 0, 0x40000000);
        }

        public static AbstractBlock GetStartDownloadBlock(uint sourceAddress, uint targetAddress, uint numBlocks)
        {
            // The download builders form a set: start announces numBlocks, each write carries data
            // at a byte offset, and close and check follow. Start and write share 0x40000000 in
            // the second argument.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x17, numBlocks, 0x40000000);
        }

        public static AbstractBlock GetWriteDownloadBlock(uint sourceAddress, uint targetAddress, uint offset, byte[] data)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x18, offset, 0x40000000, data);
        }

        public static AbstractBlock GetCloseDownloadBlock(uint sourceAddress, uint targetAddress)
        {
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x19, 0, 0);
        }

        public static AbstractBlock GetCheckFileBlock(uint sourceAddress, uint targetAddress, uint CRC, uint length)
        {
            // Passes the expected CRC and length as the two arguments.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x09, CRC, length);
        }

        public static AbstractBlock GetExecuteBlock(uint sourceAddress, uint targetAddress, byte[] parameter)
        {
            // The first argument is fixed at 1, and the caller's parameter bytes are attached as
            // data.
            return new CommunicationBlock(BlockCmd.Default, 0, targetAddress, sourceAddress, (ServerCmd)0x1e, 1, 0, parameter);
        }
    }
}
