/*
 * Turns an SDK Attempt into an immutable msCallerioAttempt that holds its outcome, the matching
 * user and its time. The OK text is lowercased, so "bad" and "ok" in any letter case map to Bad
 * and Ok, and any other value stays Unknown. A user is looked up only for Ok attempts, and a null
 * attempt yields null.
 */
using System;

using Callerio.ModuleSDK.Protocol;
using Callerio.ModuleSDK.Framework;

using ELivingSystemHarmony;

public class msCallerioAttempt
{
    private EmsCalleRioAttemptType _attemptType = EmsCalleRioAttemptType.Unknown;

    public EmsCalleRioAttemptType attemptType
    {
        get
        {
            return _attemptType;
        }
    }

    private msCallerioUser _user = null;

    public msCallerioUser user
    {
        get
        {
            return _user;
        }
    }

    private DateTime? _time = null;

    public DateTime? time
    {
        get
        {
            return _time;
        }
    }

    public msCallerioAttempt(EmsCalleRioAttemptType attemptType, msCallerioUser user, DateTime? time)
    {
        _attemptType = attemptType;
        _user = user;
        _time = time;
    }

    public static msCallerioAttempt TomsCallerioAttempt(Attempt attempt, Device reader)
    {
        if (attempt != null)
        {
            EmsCalleRioAttemptType attemptType = EmsCalleRioAttemptType.Unknown;
            msCallerioUser user = null;

            switch (attempt.OK.ToLower())
            {
                case "bad": attemptType = EmsCalleRioAttemptType.Bad; break;
                case "ok": attemptType = EmsCalleRioAttemptType.Ok; break;
            }

            if (attemptType == EmsCalleRioAttemptType.Ok)
            {
                if (reader != null)
                {
                    if (reader.Users != null)
                    {
                        // The scan does not stop at a match, so if several users share the ID the
                        // last one wins. With no match, or a null reader or user list, user stays
                        // null and onLogged ignores the attempt.
                        foreach (var u in reader.Users)
                        {
                            if (u.ID == attempt.UserID)
                            {
                                user = msCallerioUser.TomsCallerioUser(u, reader);
                            }
                        }
                    }
                }
            }
            return new msCallerioAttempt(attemptType, user, attempt.Time);
        }

        return null;
    }

}
