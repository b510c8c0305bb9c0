/*
 * Holds a read-only copy of an SDK Finger's type, CRC, creation time, relay and size. It also
 * converts finger identifiers between the SDK's FingerID and EmsCallerioFingerType. Both
 * conversions number each hand's fingers from thumb 0 to little 4, so LeftRing becomes Left3 and
 * Left3 becomes LeftRing again. TomsCallerioFinger uses ToEmskeyFingerType for the ID and returns
 * null for a null finger.
 */
using System;

using Callerio.ModuleSDK.Framework;
using Callerio.ModuleSDK.Protocol;

using ELivingSystemHarmony;

/// <summary>
/// Finger model
/// </summary>
public class msCallerioFinger
{
    private EmsCallerioFingerType _fingerID = EmsCallerioFingerType.Unknown;

    /// <summary>
    /// Finger ID
    /// </summary>
    public EmsCallerioFingerType fingerID
    {
        get
        {
            return _fingerID;
        }
    }

    private uint? _crc = null;

    public uint? CRC
    {
        get
        {
            return _crc;
        }
    }

    private DateTime? _creationTime = null;

    /// <summary>
    /// Finger template creation data and time
    /// </summary>
    public DateTime? creationTime
    {
        get
        {
            return _creationTime;
        }
    }

    private byte? _relay = null;

    public byte? relay
    {
        get
        {
            return _relay;
        }
    }

    private uint? _size = null;

    public uint? size
    {
        get
        {
            return _size;
        }
    }

    /// <summary>
    /// relay and size default to null for callers that know only the type, CRC and time.
    /// </summary>
    public msCallerioFinger(EmsCallerioFingerType fingerID, uint? crc, DateTime? creationTime, byte? relay = null, uint? size = null)
    {
        _fingerID = fingerID;
        _crc = crc;
        _creationTime = creationTime;
        _relay = relay;
        _size = size;
    }

    public static msCallerioFinger TomsCallerioFinger(Finger finger, Device reader)
    {
        if (finger != null)
        {
            return new msCallerioFinger(ToEmskeyFingerType(finger.ID), finger.CRC, finger.CreationTime, finger.Relay, finger.Size);
        }
        return null;
    }

    /// <summary>
    /// Undefined, All and any unlisted value map to Unknown. ToFingerID maps Unknown back to
    /// Undefined, so All does not survive a round trip.
    /// </summary>
    public static EmsCallerioFingerType ToEmskeyFingerType(FingerID fingerType)
    {
        switch (fingerType)
        {
            case FingerID.LeftLittle: return EmsCallerioFingerType.Left4;
            case FingerID.LeftRing: return EmsCallerioFingerType.Left3;
            case FingerID.LeftMiddle: return EmsCallerioFingerType.Left2;
            case FingerID.LeftIndex: return EmsCallerioFingerType.Left1;
            case FingerID.LeftThumb: return EmsCallerioFingerType.Left0;

            case FingerID.RightThumb: return EmsCallerioFingerType.Right0;
            case FingerID.RightIndex: return EmsCallerioFingerType.Right1;
            case FingerID.RightMiddle: return EmsCallerioFingerType.Right2;
            case FingerID.RightRing: return EmsCallerioFingerType.Right3;
            case FingerID.RightLittle: return EmsCallerioFingerType.Right4;

            case FingerID.Undefined:
            case FingerID.All: return EmsCallerioFingerType.Unknown;
            default: return EmsCallerioFingerType.Unknown;
        }

    }

    /// <summary>
    /// Inverse of ToEmskeyFingerType for the ten named fingers: for example, Right1 gives
    /// RightIndex, and Unknown or any other value gives Undefined.
    /// </summary>
    public static FingerID ToFingerID(EmsCallerioFingerType fingerType)
    {
        switch (fingerType)
        {
            case EmsCallerioFingerType.Left4: return FingerID.LeftLittle;
            case EmsCallerioFingerType.Left3: return FingerID.LeftRing;
            case EmsCallerioFingerType.Left2: return FingerID.LeftMiddle;
            case EmsCallerioFingerType.Left1: return FingerID.LeftIndex;
            case EmsCallerioFingerType.Left0: return FingerID.LeftThumb;

            case EmsCallerioFingerType.Right4: return FingerID.RightLittle;
            case EmsCallerioFingerType.Right3: return FingerID.RightRing;
            case EmsCallerioFingerType.Right2: return FingerID.RightMiddle; 
            case EmsCallerioFingerType.Right1: return FingerID.RightIndex; 
            case EmsCallerioFingerType.Right0: return FingerID.RightThumb; 

            case EmsCallerioFingerType.Unknown: return FingerID.Undefined; 
            default: return FingerID.Undefined; 
        }
    }
}
