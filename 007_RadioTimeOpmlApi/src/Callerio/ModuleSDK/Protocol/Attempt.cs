/*
 * Models one access event from a terminal reply and how it is shown and checked. Attempt holds the
 * outcome, the time, an identity (user, finger and relay, or an RFID), and the coupling code and
 * transaction ID that came with it. Test compares those two values with expected ones and, on a
 * mismatch, stores a message that Who and OK then report. IOAttempt overrides the identity and
 * check members to describe an input-state change: always successful, no identity, and a Test that
 * always passes.
 */
using System;

namespace Callerio.ModuleSDK.Protocol
{
    public class Attempt
    {
        public virtual bool Successful { get; private set; }
        public virtual DateTime? Time { get; private set; }
        public virtual uint? UserID { get; private set; }
        public virtual FingerID? Finger { get; private set; }
        public virtual byte? RelayID { get; private set; }
        public virtual ulong? RFID { get; private set; }
        public virtual uint? TransactionID { get; private set; }
        public virtual uint? CouplingCode { get; private set; }

        public Attempt(bool successful, DateTime? time, uint? userID = null, FingerID? finger = null,
            byte? relayID = null, ulong? rfid = null, uint? couplingCode = null, uint? transactionID = null)
        {
            this.Successful = successful;
            this.Time = time;
            this.RFID = rfid;
            this.UserID = userID;
            this.Finger = finger;
            this.RelayID = relayID;
            this.TransactionID = transactionID;
            this.CouplingCode = couplingCode;
        }

        /// <summary>
        /// Set only by Test on a mismatch and never cleared, so a later passing Test leaves the
        /// earlier error in place. While it is set, it takes over both Who and OK.
        /// </summary>
        private string errorMsg;

        /// <summary>
        /// Shows, in order of priority, the error message, then the RFID as 16 upper-case hex
        /// digits (0x12345678 shows as 0000000012345678), then user, finger and relay, and
        /// otherwise an empty string.
        /// </summary>
        public virtual string Who
        {
            get
            {
                if (errorMsg != null)
                    return errorMsg;
                if (RFID != null)
                    return String.Format("{0:X16}", RFID);
                if (UserID != null)
                    return "U=" + UserID + " F=" + Finger + " R=" + RelayID;
                return "";
            }
        }

        public virtual string OK
        {
            get { return errorMsg == null ? (Successful ? "OK" : "Bad") : "Error"; }
        }

        /// <summary>
        /// Compares the given CouplingCode and TransactionID with those in the Instance and returns the comparison
        /// </summary>
        /// <param name="expactedCouplingCode">Expected CouplingCode</param>
        /// <param name="expactedTransactionID">Expected TransactionID</param>
        public virtual bool[] Test(uint? expactedCouplingCode, uint? expactedTransactionID)
        {
            bool[] results = new bool[2];

            if (expactedCouplingCode == null) // if Scrambling is not activated
                results[0] = true;

            else if (CouplingCode != null)
                results[0] = expactedCouplingCode == CouplingCode;

            else
                results[0] = false; // invalid case?

            if (expactedTransactionID == null) // if Scrambling is not activated
                results[1] = true;

            else if (TransactionID != null)
                results[1] = expactedTransactionID == TransactionID;

            else // invalid case?
                results[1] = false;

            if (!results[0] && !results[1])
                errorMsg = "Wrong CC and TID";

            else if (!results[0])
                errorMsg = "Wrong Coupling Code";

            else if (!results[1])
                errorMsg = "Wrong TransactionID";


            return results;
        }
    }

    /// <summary>
    /// The values passed to the base constructor are hidden by the overrides, so only Time and
    /// InputMask come from the reply.
    /// </summary>
    public class IOAttempt : Attempt
    {
        public override bool Successful { get { return true; } }
        public override uint? UserID { get { return null; } }
        public override FingerID? Finger { get { return null; } }
        public override byte? RelayID { get { return null; } }
        public override ulong? RFID { get { return null; } }
        public override uint? TransactionID { get { return null; } }
        public override uint? CouplingCode { get { return null; } }

        public uint InputMask { get; private set; }

        public override string OK { get { return "IO"; } }
        /// <summary>
        /// Shows the input mask in binary without leading zeros, so a mask of 5 shows as "101".
        /// </summary>
        public override string Who { get { return Convert.ToString(InputMask, 2); } }

        public IOAttempt(uint inputMask, DateTime? time)
            : base(true, time, null, null, null, null)
        {
            this.InputMask = inputMask;
        }

        /// <summary>
        /// Always passes and never sets an error, so Who and OK keep reporting the input state.
        /// </summary>
        public override bool[] Test(uint? expactedCouplingCode, uint? expactedTransactionID)
        {
            return new bool[2] { true, true };
        }
    }
}
