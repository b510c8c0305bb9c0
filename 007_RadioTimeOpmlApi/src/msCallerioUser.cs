/*
 * Converts an SDK User into a msCallerioUser holding its ID, its creation time and one
 * msCallerioFinger per SDK finger, each built with the same Device.
 */
using System;
using Callerio.ModuleSDK.Framework;

public class msCallerioUser
{
    private DateTime? _creationTime = null;
    /// <summary>
    /// The ten-slot default is replaced by the constructor argument, so the array's length is
    /// whatever the caller passed.
    /// </summary>
    private msCallerioFinger[] _fingers = new msCallerioFinger[10];
    private int _id = -1;
    public msCallerioUser(int id, DateTime? creationTime, msCallerioFinger[] fingers)
    {
        _id = id;
        _creationTime = creationTime;
        _fingers = fingers;
    }
    public msCallerioFinger[] fingers
    {
        get
        {
            return _fingers;
        }
    }
    public DateTime? creationTime
    {
        get { return _creationTime; }
    }
    public int ID
    {
        get { return _id; }
    }
    public void AddFinger()
    {

    }
    /// <summary>
    /// The array grows by one per finger, so a user with three fingers gives a length-3 array in
    /// the SDK's order. A null user returns null, and the SDK ID is cast to int.
    /// </summary>
    public static msCallerioUser TomsCallerioUser(User user, Device reader)
    {
        if (user != null)
        {
            msCallerioFinger[] fingers = new msCallerioFinger[0];
            foreach (Finger finger in user.Fingers)
            {
                Array.Resize(ref fingers, fingers.Length + 1);
                fingers[fingers.Length - 1] = msCallerioFinger.TomsCallerioFinger(finger, reader);
            }
            return new msCallerioUser((int)user.ID, user.CreationTime, fingers);
        }
        else
        {
            return null;
        }
    }
}
