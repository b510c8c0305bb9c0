/*
 * Opens the Callerio SDK connection, searches for devices and wraps each one in an
 * msCallerioReader. Each reader's events are re-raised through four delegate properties, with the
 * reader's ID as the serial argument. Init calls Term first, so calling it again tears down the
 * previous readers and connection before rebuilding them. Readers are created only when the
 * connection reports itself open after Open. Readiness reported by each reader is kept in
 * _readersState, keyed by the reader instance.
 */
using System.Collections.Generic;

using System.Net.Http;

using System.Linq;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;

using Callerio.ModuleSDK.Framework;
using Callerio.ModuleSDK.Protocol;

using ELivingSystemHarmony;

/// <summary>
/// serial carries the msCallerioReader ID, which msCalleRioServer compares with the UUID column.
/// </summary>
public delegate void msCallerioBridgeAttempsEvent(string serial, List<msCallerioAttempt> attempts);

public delegate void msCallerioBridgeUsersEvent(string serial, List<msCallerioUser> users);

/// <summary>
/// Owns the SDK connection and one msCallerioReader per connected device, and forwards each reader's
/// events with the reader ID added.
/// </summary>
public class msCallerioBridge
{
    private List<msCallerioReader> _readers = new List<msCallerioReader>();

    public List<msCallerioReader> readers
    {
        get
        {
            return _readers;
        }
    }

    private List<Device> callerioDevices = new List<Device>();

    private Connection _calleRioComConnetion = null;

    /// <summary>
    /// Rebuilt together with _readers in GetAllReaders; onReaderReady updates only readers present
    /// here.
    /// </summary>
    Dictionary<msCallerioReader, msCallerioReaderInfo> _readersState = new Dictionary<msCallerioReader, msCallerioReaderInfo>();

    private msCallerioBridgeAttempsEvent _onReaderAttemptsChange = null;

    public msCallerioBridgeAttempsEvent onReaderAttemptsChange
    {
        get
        {
            return _onReaderAttemptsChange;
        }
        set
        {
            _onReaderAttemptsChange = value;
        }
    }

    private msCallerioBridgeAttempsEvent _onReaderNewAttempts = null;

    public msCallerioBridgeAttempsEvent onReaderNewAttempts
    {
        get
        {
            return _onReaderNewAttempts;
        }
        set
        {
            _onReaderNewAttempts = value;
        }
    }

    private msCallerioBridgeUsersEvent _onReaderUsersChange = null;

    public msCallerioBridgeUsersEvent onReaderUsersChange
    {
        get
        {
            return _onReaderUsersChange;
        }
        set
        {
            _onReaderUsersChange = value;
        }
    }

    private msCallerioBridgeUsersEvent _onReaderNewUsers = null;

    public msCallerioBridgeUsersEvent onReaderNewUsers
    {
        get
        {
            return _onReaderNewUsers;
        }
        set
        {
            _onReaderNewUsers = value;
        }
    }

    public void Init()
    {
        Term();

        _calleRioComConnetion = new Connection();
        _calleRioComConnetion.ErrorOccurred += _calleRioComConnetion_ErrorOccurred;
        _calleRioComConnetion.PropertyChanged += _calleRioComConnetion_PropertyChanged;
        _calleRioComConnetion.StoreTemplate += _calleRioComConnetion_StoreTemplate;
        // Open runs as a command; if the connection is not open afterwards, GetAllReaders does
        // nothing and readers stays empty.
        _calleRioComConnetion.Open.Execute(null);

        GetAllReaders();
    }

    private void GetAllReaders()
    {
        if (_calleRioComConnetion != null)
        {
            if (_calleRioComConnetion.IsOpen)
            {
                _calleRioComConnetion.Search.Execute(null);
                // Devices is copied to a list right after Search. The old readers are then
                // terminated and both collections cleared before new wrappers are made, so after
                // this call the list matches the latest search.
                var connectedReaders = _calleRioComConnetion.Devices.ToList();

                foreach (var r in _readers)
                {
                    r.Term();
                }

                _readers.Clear();
                _readersState.Clear();

                foreach (var connectedReader in connectedReaders)
                {
                    msCallerioReader new_reader = new msCallerioReader(connectedReader);
                    new_reader.onReaderReady += onReaderReady;
                    new_reader.onAttemptsChanged += onAttemptsChange;
                    new_reader.onNewAttempts += onNewAttempts;
                    new_reader.onUsersChanged += onUsersChange;
                    new_reader.onNewUsers += onNewUsers;
                    // Handlers are attached before Init, so any event the reader raises from Init
                    // already reaches this bridge.
                    new_reader.Init();
                    _readers.Add(new_reader);
                    _readersState.Add(new_reader, new msCallerioReaderInfo());
                }
            }
        }
    }

    public void Term()
    {
        foreach (var r in _readers)
        {
            r.Term();
        }
        _readers.Clear();

        if (_calleRioComConnetion != null)
        {
            // Close runs only when the connection is open and the command allows it. Dispose and
            // clearing the field happen in every case, so a later Init starts with a fresh
            // Connection.
            if ((_calleRioComConnetion.IsOpen) && (_calleRioComConnetion.Close.CanExecute(null)))
            {
                _calleRioComConnetion.Close.Execute(null);
            }
            _calleRioComConnetion.Dispose();
            _calleRioComConnetion = null;
        }
    }

    private void _calleRioComConnetion_StoreTemplate(FingerTemplate obj)
    {

    }

    private void _calleRioComConnetion_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {

    }

    private void _calleRioComConnetion_ErrorOccurred(string obj)
    {
        
    }

    private void onAttemptsChange(msCallerioReader reader)
    {
        if (_onReaderAttemptsChange != null)
        {
            // The change events pass the reader's whole list, while the new-item events below pass
            // only the items the reader reported as new. When no handler is set, nothing happens.
            _onReaderAttemptsChange(reader.ID, reader.attempts);
        }
    }

    private void onNewAttempts(List<msCallerioAttempt> newAttempts, msCallerioReader reader)
    {
        if (_onReaderNewAttempts != null)
        {
            _onReaderNewAttempts(reader.ID, newAttempts);
        }
    }

    private void onUsersChange(msCallerioReader reader)
    {
        if (_onReaderUsersChange != null)
        {
            _onReaderUsersChange(reader.ID, reader.users);
        }
    }

    private void onNewUsers(List<msCallerioUser> newUsers, msCallerioReader reader)
    {
        if (_onReaderNewUsers != null)
        {
            _onReaderNewUsers(reader.ID, newUsers);
        }
    }

    private void onReaderReady(msCallerioReader reader, bool isReady)
    {
        // A reader not in _readersState, such as one from an earlier search, is ignored.
        msCallerioReaderInfo readerInfo;
        if (_readersState.TryGetValue(reader, out readerInfo))
        {
            readerInfo.isReady = isReady;
        }
    }
}

/// <summary>
/// Mutable per-reader state held by msCallerioBridge; isReady stays false until the reader reports
/// otherwise.
/// </summary>
public class msCallerioReaderInfo
{
    private bool _isReady = false;

    public bool isReady
    {
        get { return _isReady; }
        set { _isReady = value; }
    }
}
