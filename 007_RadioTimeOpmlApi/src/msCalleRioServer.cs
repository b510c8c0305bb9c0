/*
 * Ties fingerprint readers reached through msCallerioBridge to stored scenario IDs, and fires
 * onActivateScenario when an enrolled finger is recognised. Init must run first: it creates the
 * bridge and subscribes onLogged to its new-attempt event. Until then EnrollFinger, DeleteFinger
 * and DeleteAllFingers return false and change nothing. Enrolment adds a user on the reader and
 * records a (reader ID, scenario, finger index) row in SQLite, and deletion removes both. When a
 * reader reports new attempts, onLogged loads that reader's rows and matches them against the user
 * IDs of the successful attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ELivingSystemHarmony;

/// <summary>
/// Links fingerprint readers to scenarios: each row in callerio_finger_action maps a reader UUID and
/// finger ID to the scenario to start when that finger is recognised.
/// </summary>
public class msCalleRioServer
{
    private msCallerioBridge _msCallerioBridge = null;
    private msCalleRioLoggedServerEvent _onActivateScenario = null;

    public msCalleRioLoggedServerEvent onActivateScenario
    {
        get
        {
            return _onActivateScenario;
        }
        set
        {
            _onActivateScenario = value;
        }
    }

    private string _serialPortName = "";

    public string SerialPortName
    {
        get
        {
            return _serialPortName;
        }
    }

    /// <summary>
    /// Scenario IDs, indexed by the scenarioIndex passed to EnrollFinger. The constructor and
    /// setter store the caller's list reference, so later changes the caller makes to that list are
    /// seen here.
    /// </summary>
    private List<string> _scenariosID = new List<string>();

    public List<string> ScenariosID
    {
        get
        {
            return _scenariosID;
        }
        set
        {
            _scenariosID = value;
        }
    }

    private SQLite.SQLiteAsyncConnection _databaseConnection = null;

    public msCalleRioServer(string serialPortName, SQLite.SQLiteAsyncConnection databaseConnection, List<string> scenariosID)
    {
        _databaseConnection = databaseConnection;

        _scenariosID = scenariosID;
        _serialPortName = serialPortName;
    }

    public void Init()
    {
        _msCallerioBridge = new msCallerioBridge();
        _msCallerioBridge.Init();

        // The property is a plain delegate, so += reads it, combines it with onLogged and writes
        // the result back through the setter.
        _msCallerioBridge.onReaderNewAttempts += onLogged;
    }

    /// <summary>
    /// serial is the reader ID the bridge passes along. Each stored row is checked against each
    /// attempt, and a scenario fires only for an Ok attempt whose resolved user ID equals the row's
    /// fingerID. For example, rows (finger 3 → S1, finger 5 → S2) with attempts [Ok user 3, Bad, Ok
    /// user 7] fire S1 once. A null row list, from no connection or a failed query, returns early,
    /// and attempts with no resolved user are skipped.
    /// </summary>
    private void onLogged(string serial, List<msCallerioAttempt> new_attempts)
    {
        List<msCalleRioFingerActionDB> fingers = ReadToDatabase(serial);
        if (fingers == null)
        {
            return;
        }
        foreach (var f in fingers)
        {
            foreach (var a in new_attempts)
            {
                if (a.user != null)
                {
                    if (a.attemptType == EmsCalleRioAttemptType.Ok)
                    {
                        if (f.fingerID == a.user.ID)
                        {
                            System.Console.WriteLine("Call scenario: " + f.scenarioID);
                            if (_onActivateScenario != null)
                            {
                                _onActivateScenario(f.scenarioID);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Database errors are swallowed here, so a failed insert still leaves EnrollFinger reporting
    /// success. The finger's old row is removed first, so re-enrolling it replaces its scenario.
    /// </summary>
    private void WriteToDatabase(msCalleRioFingerActionModel action)
    {
        string statement = "INSERT OR REPLACE INTO callerio_finger_action(UUID,scenarioID,fingerID) " +
                           "VALUES(?,?,?)";
        RemoveFingerFromDB(action.UUID, (int)action.fingerID);

        if (_databaseConnection != null)
        {
            try
            {
                _databaseConnection.ExecuteAsync(statement, action.UUID, action.scenarioID, action.fingerID).Wait();
            }
            catch (System.Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// Returns every row whose UUID equals the given reader ID, blocking until the query finishes.
    /// It returns null when there is no connection or the query throws, and an empty list when
    /// nothing matches.
    /// </summary>
    private List<msCalleRioFingerActionDB> ReadToDatabase(string uuid)
    {
        List<msCalleRioFingerActionDB> result = null;
        string statement = "SELECT * FROM callerio_finger_action WHERE UUID = ?";

        if (_databaseConnection != null)
        {
            try
            {
                result = _databaseConnection.QueryAsync<msCalleRioFingerActionDB>(statement, uuid).GetAwaiter().GetResult();
            }
            catch (System.Exception ex)
            {

            }
        }

        return result;
    }

    /// <summary>
    /// Deletes the row for one reader and finger index, blocking until the delete completes. When
    /// no row matches, nothing changes, and errors are absorbed.
    /// </summary>
    private void RemoveFingerFromDB(string uuid, int finger)
    {
        string statement = "DELETE FROM callerio_finger_action WHERE UUID = ? AND fingerID = ?; ";

        if (_databaseConnection != null)
        {
            try
            {
                _databaseConnection.ExecuteAsync(statement, uuid, finger).Wait();
            }
            catch (System.Exception ex)
            {

            }
        }
    }

    public bool EnrollFinger(string uuid, int index, int scenarioIndex)
    {
        bool result = false;

        if (_msCallerioBridge != null)
        {
            msCallerioReader reader = _msCallerioBridge.readers.FirstOrDefault(x => x.ID == uuid);
            if (reader != null)
            {
                // The reader gets the user under the caller's index with finger type Left0. The
                // result comes from AddUser alone, and the database row is written whether or not
                // AddUser succeeded.
                result = reader.AddUser(index, EmsCallerioFingerType.Left0, false);

                try
                {
                    // The scenario is looked up by position: with scenarios ["A","B"] and
                    // scenarioIndex 1, the row stores "B". An out-of-range index throws here,
                    // after AddUser has already run, and the catch sets the result to false.
                    WriteToDatabase(new msCalleRioFingerActionModel(uuid, _scenariosID[scenarioIndex], (uint)index));
                }
                catch
                {
                    result = false;
                }
            }
        }

        return result;
    }

    public bool DeleteFinger(string uuid, int index)
    {
        bool result = false;
        if (_msCallerioBridge != null)
        {
            msCallerioReader reader = _msCallerioBridge.readers.FirstOrDefault(x => x.ID == uuid);
            if (reader != null)
            {
                // When no user has this index the result is false, and the database row is still
                // removed.
                msCallerioUser user = reader.users.FirstOrDefault(x => x.ID == index);
                result = user != null && reader.RemoveUser(user);
                RemoveFingerFromDB(uuid, index);
            }
        }

        return result;
    }

    /// <summary>
    /// The result reflects only the last RemoveUser call, and false when the reader has no users.
    /// As in DeleteFinger, each user's database row is removed whether or not RemoveUser succeeded.
    /// </summary>
    public bool DeleteAllFingers(string uuid)
    {
        bool result = false;


        if (_msCallerioBridge != null)
        {
            msCallerioReader reader = _msCallerioBridge.readers.FirstOrDefault(x => x.ID == uuid);
            if (reader != null)
            {
                foreach (var user in reader.users)
                {
                    result = reader.RemoveUser(user);
                    RemoveFingerFromDB(uuid, user.ID);
                }
            }
        }

        return result;
    }
}

/// <summary>
/// Immutable values handed to WriteToDatabase; fingerID is the reader user index, stored as uint.
/// </summary>
public class msCalleRioFingerActionModel
{
    private string _uuid = "";
    private string _scenarioID = "";
    private uint _fingerID = 0;

    public msCalleRioFingerActionModel(string uuid, string scenarioID, uint fingerID)
    {
        _uuid = uuid;
        _scenarioID = scenarioID;
        _fingerID = fingerID;
    }

    public string UUID
    {
        get
        {
            return _uuid;
        }
    }

    public string scenarioID
    {
        get
        {
            return _scenarioID;
        }
    }

    public uint fingerID
    {
        get
        {
            return _fingerID;
        }
    }
}

/// <summary>
/// Row type for the callerio_finger_action table, which ReadToDatabase fills by column name through
/// SELECT *. The insert names only UUID, scenarioID and fingerID, so id comes from auto-increment.
/// </summary>
[SQLite.Table("callerio_finger_action")]
public class msCalleRioFingerActionDB
{
    [SQLite.PrimaryKey, SQLite.NotNull, SQLite.AutoIncrement]
    public int id { get; set; }

    [SQLite.NotNull]
    public string UUID { get; set; }

    [SQLite.NotNull]
    public string scenarioID { get; set; }

    [SQLite.NotNull]
    public uint fingerID { get; set; }
}
