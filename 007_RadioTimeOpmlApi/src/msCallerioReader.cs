/*
 * Init must run first: it hooks PropertyChanged, starts polling and launches the loop in
 * th_SyncReader. Each pass of that loop, about every 350 ms, re-issues any of the serial, time and
 * users fetches whose done flag is still false. Once _reSyncEveryTime (10 minutes by default) has
 * passed, the loop clears all three flags. Each device property change runs CheckChanges, which
 * rebuilds the user or attempt list whenever the device's count differs from the last count seen.
 * The public users and attempts getters return null while that rebuild runs. Readiness is
 * recomputed on every pass, and onReaderReady fires only when it changes. Term stops the loop and
 * disposes the device.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System;
using System.Collections.Specialized;
using Callerio.ModuleSDK.Framework;
using Callerio.ModuleSDK.Protocol;

/// <summary>
/// Each callback receives the reader, so one handler can serve several readers.
/// </summary>
public delegate void msCallerioReaderAttempts(List<msCallerioAttempt> newAttemps, msCallerioReader reader);

public delegate void msCallerioReaderEvent(msCallerioReader reader);

public delegate void msCallerioReaderReadyEvent(msCallerioReader reader, bool isReady);

public delegate void msCallerioReaderUsers(List<msCallerioUser> newUsers, msCallerioReader reader);

/// <summary>
/// Wraps one callerio Device: a background loop keeps it polling and refreshes serial, clock and users,
/// and the property-change handler mirrors users and attempts into local lists.
/// </summary>
public class msCallerioReader
{
    private Device _comDevice = null;
    // Indicates if reader is in poling state
    private bool _isInPollingState = false;
    /// <summary>
    /// A done flag means the matching command was executed since the last resync, not that the
    /// device has answered.
    /// </summary>
    private bool _isRefreshSerialDone = false;
    private bool _isRefreshTimeDone = false;
    private bool _isRefreshUsersDone = false;
    /// <summary>
    /// These flags are true only while CheckChanges rebuilds a list. During that time the getters
    /// return null and the reader is not ready.
    /// </summary>
    private bool _isUsersInUpdateState = false;
    private bool _isAttemptsInUpdateState = false;
    // Indicates if reader is ready for use
    private bool _isReaderReady = false;
    // Users count status in time.
    private int _usersCount = -1;
    // Attempts count status in time.
    private int _attemptsCount = -1;
    // Reader ID
    private string _id = "";
    // Reader sync time
    private TimeSpan _reSyncEveryTime = new TimeSpan(0, 10, 0);

    /// <summary>
    /// Handle of the sync loop thread; Term stops it and sets it to null.
    /// </summary>
    private syvelinThread th_cheker = null;
    // Is executed when reader is ready for use.
    private msCallerioReaderReadyEvent _onReaderReady = null;
    // Is executed when users are changed.
    private msCallerioReaderEvent _onUsersChanged = null;
    // Is executed when new users are added.
    private msCallerioReaderUsers _onNewUsers = null;
    // Is executed when attempts are changed.
    private msCallerioReaderEvent _onAttemptsChanged = null;
    // Is executed when new user attempts are added.
    private msCallerioReaderAttempts _onNewAttempts = null;
    // Users properties
    private List<msCallerioUser> _users = null;
    // Users attempts
    private List<msCallerioAttempt> _attempts = null;

    // Construct
    public msCallerioReader(Device reader)
    {
        _comDevice = reader;
    }
    /// <summary>
    /// If StartStopPolling cannot execute, nothing is hooked and no loop starts, so the reader
    /// never becomes ready.
    /// </summary>
    public void Init()
    {
        if (_comDevice != null)
        {
            if (_comDevice.StartStopPolling.CanExecute(null))
            {
			    _comDevice.PropertyChanged += devicePropertyChanged;
				_comDevice.StartStopPolling.Execute(null);
				_isInPollingState = true;
                th_cheker = new syvelinThread(th_SyncReader);
                th_cheker.Start();
                // The collection handlers take no action for any kind of change. List updates
                // arrive through CheckChanges, which runs from PropertyChanged.
                _comDevice.Attempts.CollectionChanged += attempts_CollectionChanged;
                _comDevice.Users.CollectionChanged += users_CollectionChanged;
			}
        }
    }
    /// <summary>
    /// The loop is stopped before the device is disposed. Afterwards _comDevice is null, so Init
    /// does nothing on this instance.
    /// </summary>
    public void Term()
    {
		if (th_cheker != null)
		{
			th_cheker.Stop();
			th_cheker = null;
		}
		if (_comDevice != null)
        {
            _comDevice.Dispose();
            _comDevice = null;
        }
    }

    private void users_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {        
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
            default:
                break;
        }
    }
	private void attempts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Replace:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
            default:
                break;
        }
    }
    private void devicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Property names are compared in lower case, so "Serial" matches. Every change, whatever
        // its name, then runs CheckChanges.
        switch (e.PropertyName.ToLower())
        {
            case "serial":
                if (_comDevice != null)
                {
                    // _id stays empty until the device reports a serial, and an empty _id keeps
                    // the reader not ready.
                    _id = _comDevice.Serial;
                }
                break;
        }
        CheckChanges();
    }
    // Users properties
    public List<msCallerioUser> users
    {
        // Returns null during a rebuild and also before the first rebuild, while _users is still
        // null. Otherwise it returns the reader's own list, which later rebuilds change.
        get
        {
            if (_isUsersInUpdateState == false)
            {
                return _users;
            }
            else
            {
                return null;
            }
        }
    }
    // Users attempts
    public List<msCallerioAttempt> attempts
    {
        get
        {
            if (_isAttemptsInUpdateState == false)
            {
                return _attempts;
            }
            else
            {
                return null;
            }
        }
    }

    // Is executed when users are changed.
    public msCallerioReaderEvent onUsersChanged
    {
        get { return _onUsersChanged; }
        set { _onUsersChanged = value; }
    }
    // Is executed when new users are added.
    public msCallerioReaderUsers onNewUsers
    {
        get { return _onNewUsers; }
        set { _onNewUsers = value; }
    }
    // Is executed when attempts are changed.
    public msCallerioReaderEvent onAttemptsChanged
    {
        get { return _onAttemptsChanged; }
        set { _onAttemptsChanged = value; }
    }
    // Is executed when new user attempts are added.
    public msCallerioReaderAttempts onNewAttempts
    {
        get { return _onNewAttempts; }
        set { _onNewAttempts = value; }
    }
    // Is executed when reader is ready for use.
    public msCallerioReaderReadyEvent onReaderReady
    {
        get { return _onReaderReady; }
        set { _onReaderReady = value; }
    }
    // Reader sync time
    public TimeSpan reSyncEveryTime
    {
        get { return _reSyncEveryTime; }
        set { _reSyncEveryTime = value; }
    }
    // Reader ID
    public string ID
    {
        get { return _id; }
    }
    // Indicates if reader is ready for use
    public bool isReaderReady
    {
        get { return _isReaderReady; }
    }
    // Thread
    private void th_SyncReader(syvelinThread thread)
    {
        // A pass runs about every 350 ms until WaitForExit reports exit. Example: with the
        // 10-minute default, the first pass after 10 minutes clears all three flags, and the same
        // pass issues the fetches again.
        DateTime currTime = DateTime.Now;
        while (!thread.WaitForExit(350))
        {
            if (DateTime.Now - currTime > _reSyncEveryTime)
            {
                currTime = DateTime.Now;
                _isRefreshSerialDone = _isRefreshTimeDone = _isRefreshUsersDone = false;
            }
            SyncReader();
        }
    }
    private void SyncReader()
    {
        if (_comDevice != null)
        {
            if (_comDevice.DeviceCom != null)
            {
                if (_comDevice.DeviceCom.IsPolling == false)
                {
                    if (_comDevice.StartStopPolling.CanExecute(null))
                    {
                        _comDevice.StartStopPolling.Execute(null);
                    }
                }
            }
        }
        if (_isRefreshSerialDone == false)
        {
            RefreshSerial();
        }
        if (_isRefreshTimeDone == false)
        {
            RefreshTime();
        }
        if (_isRefreshUsersDone == false)
        {
            RefreshUsers();
        }
        // Ready needs a non-empty serial, polling started, all three fetches issued since the last
        // resync, and no rebuild running. Readiness drops after a resync only if one of the
        // commands cannot execute on that pass.
        bool isReady = !string.IsNullOrEmpty(_id) && _isInPollingState && _isRefreshSerialDone && _isRefreshTimeDone && _isRefreshUsersDone && _isUsersInUpdateState == false && _isAttemptsInUpdateState == false;
        if (_isReaderReady != isReady)
        {
            if (_onReaderReady != null)
            {
                // The handler runs before _isReaderReady is updated, so reading isReaderReady
                // inside it still returns the old value.
                _onReaderReady(this, isReady);
            }
            _isReaderReady = isReady;
        }
    }
    /// <summary>
    /// The three refresh methods share one pattern: run the command if it can execute now and mark
    /// it done, otherwise leave it for the next pass. Before polling has started, they do nothing.
    /// </summary>
    private void RefreshSerial()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.FetchSerial.CanExecute(null))
            {
                _comDevice.FetchSerial.Execute(null);
                _isRefreshSerialDone = true;
            }
            else
            {
                _isRefreshSerialDone = false;
            }
        }
    }
    private void RefreshTime()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.SyncTime.CanExecute(null))
            {
                _comDevice.SyncTime.Execute(null);
                _isRefreshTimeDone = true;
            }
            else
            {
                _isRefreshTimeDone = false;
            }
        }
    }
    private void RefreshUsers()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.FetchUsers.CanExecute(null))
            {
                _comDevice.FetchUsers.Execute(null);
                _isRefreshUsersDone = true;
            }
            else
            {
                _isRefreshUsersDone = false;
            }
        }
    }
    /// <summary>
    /// Only a change in count triggers a rebuild. If one user is removed and another added, the
    /// count stays the same, and the change is not mirrored until a later count change.
    /// </summary>
    private void CheckChanges()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.Users != null)
            {
                // User count changed
                if (_comDevice.Users.Count != _usersCount)
                {
                    _isUsersInUpdateState = true;
                    _usersCount = _comDevice.Users.Count;                    
                    Console.WriteLine("New user state: " + _usersCount);
                    UpdateUsers();
                    _isUsersInUpdateState = false;
                }
            }
            if (_comDevice.Attempts != null)
            {
                // Attempt count changed
                if (_comDevice.Attempts.Count != _attemptsCount)
                {
                    _isAttemptsInUpdateState = true;
                    _attemptsCount = _comDevice.Attempts.Count;
                    Console.WriteLine("New attempts state: " + _attemptsCount);
                    UpdateAttempts();
                    _isAttemptsInUpdateState = false;
                }
            }
        }
    }
    void UpdateUsers()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.Users != null)
            {
                List<msCallerioUser> newUsers = new List<msCallerioUser>();
                if (_users == null)
                {
                    _users = new List<msCallerioUser>();
                }

                _users.RemoveAll(x => !_comDevice.Users.Any(u => u.ID == x.ID));
                foreach (User user in _comDevice.Users)
                {
                    // Users are matched by ID; users gone from the device are dropped. A user whose
                    // ID is already stored is never refreshed.
                    if (_users.Where<msCallerioUser>(x => x.ID == user.ID).Count() == 0)
                    {
                        newUsers.Add(msCallerioUser.TomsCallerioUser(user, _comDevice));
                    }
                }
                _users.AddRange(newUsers);
                // Update event
                if (_onNewUsers != null && newUsers.Count > 0)
                {
                    // onNewUsers receives only the users added by this rebuild and fires only when
                    // there is at least one. onUsersChanged fires after every rebuild, even one
                    // that only removed users.
                    _onNewUsers(newUsers, this);
                }
                
                if (_onUsersChanged != null)
                {
                    _onUsersChanged(this);
                }
            }
        }
    }
    /// <summary>
    /// Attempts are matched by Time alone, so a device attempt with the same time as any stored
    /// attempt counts as known. Stored attempts are never removed, so the list only grows.
    /// </summary>
    void UpdateAttempts()
    {
        if (_comDevice != null && _isInPollingState)
        {
            if (_comDevice.Attempts != null)
            {
                List<msCallerioAttempt> newAttempts = new List<msCallerioAttempt>();
                if (_attempts == null)
                {
                    _attempts = new List<msCallerioAttempt>();
                }

                foreach (Attempt attempt in _comDevice.Attempts)
                {
                    if (_attempts.Where<msCallerioAttempt>(x => x.time == attempt.Time).Count() == 0)
                    {
                        newAttempts.Add(msCallerioAttempt.TomsCallerioAttempt(attempt, _comDevice));
                    }
                }
                _attempts.AddRange(newAttempts);
                // Update event
                if (_onNewAttempts != null && newAttempts.Count > 0)
                {
                    _onNewAttempts(newAttempts, this);
                }
                if (_onAttemptsChanged != null)
                {
                    _onAttemptsChanged(this);
                }
            }
        }
    }

    /// <summary>
    /// Picks the lowest ID from 1 to 4000 that no device user has; for example, with users 1, 2 and
    /// 4 it returns 3. It returns -1 when all 4000 are taken. The ID is returned even when the
    /// finger maps to All or Undefined and no enrollment is sent.
    /// </summary>
    public int AddUser(EmsCallerioFingerType userFinger, bool accurateScan = false)
    {
        int newUserID = -1;
        if (_comDevice != null)
        {
            List<User> users = _comDevice.Users.OrderBy(x => x.ID).ToList();
            for (int i = 1; i <= 4000; i++)
            {
                if (users.Where(x => x.ID == i).Count() == 0)
                {
                    newUserID = i;
                    break;
                }
            }
            if (newUserID > 0)
            {
                FingerID fingerID = msCallerioFinger.ToFingerID(userFinger);
                if (fingerID != FingerID.All && fingerID != FingerID.Undefined)
                {
                    _comDevice.EnrollUser((uint)newUserID, fingerID, 0, new TimeSpan(0,1,0), accurateScan);
                }
            }
        }
        return newUserID;
    }
    /// <summary>
    /// Enrolls under the caller's ID without checking it against existing users. It returns true
    /// whether or not an enrollment was sent.
    /// </summary>
    public bool AddUser(int id, EmsCallerioFingerType userFinger, bool accurateScan = false)
    {
        if (_comDevice != null)
        {
            FingerID fingerID = msCallerioFinger.ToFingerID(userFinger);
            if (fingerID != FingerID.All && fingerID != FingerID.Undefined)
            {
                _comDevice.EnrollUser((uint)id, fingerID, 0, new TimeSpan(0, 1, 0), accurateScan);
            }
        }
        return true;
    }
    /// <summary>
    /// Returns false when there is no device, no user with that ID, or DeleteUser cannot execute.
    /// True means the command ran, not that the device confirmed it.
    /// </summary>
    public bool RemoveUser(msCallerioUser user)
    {
        if (_comDevice != null)
        {
            List<User> users = _comDevice.Users.Where(x => x.ID == user.ID).ToList();
            if (users.Count > 0)
            {
                if (_comDevice.DeleteUser.CanExecute(users[0]))
                {
                    _comDevice.DeleteUser.Execute(users[0]);
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Does nothing when Reboot cannot execute at the moment.
    /// </summary>
    public void Reboot()
    {
        if (_comDevice != null)
        {
            if (_comDevice.Reboot.CanExecute(null))
            {
                _comDevice.Reboot.Execute(null);

            }
        }
    }
}
