/*
 * Defines the one-byte command codes and the result, panel-type and weekday value sets used by
 * Satel_system, as nested enums of the static SATEL_Messages class. Codes up to 0x31 cover zone,
 * partition, output, door and trouble states. From 0x80 come the Control actions, event reads and
 * connection replies. Nothing here holds state; the enums only fix numeric values.
 */
namespace Satel_system
{
    public static class SATEL_Messages
    {

        /// <summary>
        /// Backed by byte so each value casts straight to one command byte; source order differs
        /// from value order, so Enum.GetValues returns them sorted by value, putting
        /// Command_ZonesIsolate (0x26) after Command_PartitionsWithViolatedZones (0x25).
        /// </summary>
        public enum eSatelMessages : byte
        {
            Command_ZonesViolation = 0x00,

            Command_ZonesTamper = 0x01,

            Command_ZonesAlarm = 0x02,

            Command_ZonesTamperAlarm = 0x03,

            Command_ZonesAlarmMemory = 0x04,

            Command_ZonesTamperAlarmMemory = 0x05,

            Command_ZonesBypass = 0x06,

            Command_ZonesNoViolationTrouble = 0x07,

            Command_ZonesLongViolationTrouble = 0x08,

            /// <summary>
            /// Zone codes run 0x00 to 0x08 contiguously, then resume at 0x26, 0x28 and 0x29, so one
            /// range test cannot recognise every zone code.
            /// </summary>
            Command_ZonesIsolate = 0x26,

            Command_ZonesMasked = 0x28,

            Command_ZonesMaskedMemory = 0x29,

            Command_ArmedPartitionsSuppressed = 0x09,

            Command_ArmedPartitionsReally = 0x0A,

            Command_PartitionsArmedInMode1 = 0x2A,

            Command_PartitionsArmedInMode2 = 0x0B,

            Command_PartitionsArmedInMode3 = 0x0C,

            Command_PartitionsWithFirstCodeEntered = 0x0D,

            Command_PartitionsEntryTime = 0x0E,

            Command_PartitionsEntryTimeMore10s = 0x0F,

            Command_PartitionsEntryTimeLess10s = 0x10,

            Command_PartitionsTemporaryBlocked = 0x11,

            Command_PartitionsBlockedForGuardRound = 0x12,

            Command_PartitionsAlarm = 0x13,

            Command_PartitionsFireAlarm = 0x14,

            Command_PartitionsAlarmMemory = 0x15,

            Command_PartitionsFireAlarmMemory = 0x16,

            Command_PartitionsWithViolatedZones = 0x25,

            Command_PartitionsWithVerifiedAlarms = 0x27,

            Command_PartitionsWithWarningAlarms = 0x2B,



            Command_OutputsStates = 0x17,

            Command_DoorsOpened = 0x18,

            Command_DoorsOpenedLong = 0x19,

            // trouble
            Command_Troubles1 = 0x1B,

            Command_Troubles2 = 0x1C,

            Command_Troubles3 = 0x1D,

            Command_Troubles4 = 0x1E,

            Command_Troubles5 = 0x1F,

            /// <summary>
            /// Trouble parts 1 to 5 are 0x1B to 0x1F, but parts 6 to 8 jump to 0x2C, 0x2D and 0x30,
            /// so part N is not 0x1B plus N minus 1: for part 6 that gives 0x20, which is
            /// Command_TroublesMemory1.
            /// </summary>
            Command_Troubles6 = 0x2C,

            Command_Troubles7 = 0x2D,
            
            Command_Troubles8 = 0x30,


            Command_TroublesMemory1 = 0x20,

            Command_TroublesMemory2 = 0x21,

            Command_TroublesMemory3 = 0x22,

            Command_TroublesMemory4 = 0x23,

            Command_TroublesMemory5 = 0x24,

            /// <summary>
            /// Memory parts 6 to 8 likewise jump to 0x2E, 0x2F and 0x31, interleaved with the
            /// trouble parts above.
            /// </summary>
            Command_TroublesMemory6 = 0x2E,

            Command_TroublesMemory7 = 0x2F,

            Command_TroublesMemory8 = 0x31,


            Command_RCTAndBasicStatus = 0x1A,

            Command_ReadZoneTemperature = 0x7D,

            Command_ModuleVersion = 0x7C,

            Command_IntegraVersion = 0x7E,

            Command_DataChanged = 0x7F,


            Command_ControlArmMode0 = 0x80,

            Command_ControlArmMode1 = 0x81,

            Command_ControlArmMode2 = 0x82,

            Command_ControlArmMode3 = 0x83,

            Command_ControlDisarm = 0x84,

            Command_ControlClearAlarm = 0x85,


            /// <summary>
            /// Each force-arm code is the arm code for the same mode plus 0x20: mode 2 arms with
            /// 0x82 and force-arms with 0xA2.
            /// </summary>
            Command_ControlForceArmMode0 = 0xA0,

            Command_ControlForceArmMode1 = 0xA1,

            Command_ControlForceArmMode2 = 0xA2,

            Command_ControlForceArmMode3 = 0xA3,

            Command_ControlZoneBypass = 0x86,

            Command_ControlZoneUnBypass = 0x87,

            Command_ControlOutputOn = 0x88,

            Command_ControlOutputOff = 0x89,

            Command_ControlOpenDoor = 0x8A,

            Command_ControlClearTroubleMemory = 0x8B,

            Command_ControlZonesIsolate = 0x90,

            Command_ControlOutputSwitch = 0x91,


            Command_ReadEvent = 0x8C,

            Command_GetEventText = 0x8F,


            Command_ConnectionStatus = 0xF0,

            Command_Result = 0xEF,


            Command_ControlArmDisarmWithPinCode = 0xF1,
        }

        #region Enums

        /// <summary>
        /// Private, so these panel-type codes are usable only inside SATEL_Messages; the values are
        /// not sequential (0 to 4, 8, 0x42, 0x43, 0x48, 0x84), so each must be matched exactly.
        /// </summary>
        private enum EIntegraType
        {
            IntegraType_24 = 0,
            IntegraType_32 = 1,
            IntegraType_64 = 2,
            IntegraType_64_PLUS = 0x42,
            IntegraType_128 = 3,
            IntegraType_128_PLUS = 0x43,
            IntegraType_128_WRL_SIM300 = 4,
            IntegraType_128_WRL_LEON = 0x84,
            IntegraType_256_PLUS = 0x48,
            IntegraType_256_PLUS_ = 8
        }

        /// <summary>
        /// Codes 0 to 8 are contiguous, then 17 and 18, then 0xFF (255); being int-backed, a
        /// received byte 0xFF cast here still equals Result_CommandAccepted.
        /// </summary>
        public enum EResult
        {
            Result_Ok = 0,
            Result_RequestinUserModeNotFound = 1,
            Result_NoAccess = 2,
            Result_SelectedUserDoesNotExist = 3,
            Result_SelectedUserAlreadyExist = 4,
            Result_WrongCodeOrCodeAlreadyExists = 5,
            Result_TelephoneCodeAlreadyExists = 6,
            Result_ChangeCodeIsTheSame = 7,
            Result_OtherError = 8,
            Result_CanNotArmButCabUseForceArm = 17,
            Result_CanNotArm = 18,
            Result_CommandAccepted = 0xFF

        }
        /// <summary>
        /// Starts at Monday = 0, unlike System.DayOfWeek where Sunday is 0, so a direct cast shifts
        /// days: System.DayOfWeek.Monday (1) becomes DayOfWeek_Tuesday.
        /// </summary>
        public enum EDayOfWeek
        {
            DayOfWeek_Monday = 0,
            DayOfWeek_Tuesday = 1,
            DayOfWeek_Wednesday = 2,
            DayOfWeek_Thurday = 3,
            DayOfWeek_Friday = 4,
            DayOfWeek_Saturday = 5,
            DayOfWeek_Sunday = 6
        }
        #endregion
    }
}
