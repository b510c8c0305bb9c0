/*
 * Records a timed sequence of value changes for one pid and serialises it as JSON text. Start
 * clears earlier records, fires the state callback and begins timing. While recording is on, Add
 * appends each change as three list entries: the id, the value, and the milliseconds since the
 * previous Add or Start. Stop and Abort both end recording, but only Abort raises the callback.
 * ToString and ToLogicString walk the entries in steps of three, and ToString also writes the
 * recorder's pid.
 */
using System;
using System.Collections.Generic;

namespace syvelin.Eden
{
    public class SceneRecorder : ISceneRecorder
    {
        /// <summary>
        /// m_records is a flat list in groups of three: id, value, and duration in milliseconds as
        /// text. Every Add that appends writes all three, so its count stays a multiple of three.
        /// </summary>
        bool m_isRecording = false;
        string m_pid = "";
        /// <summary>
        /// Time of the last Start or Add, used as the base for the next entry's measured duration.
        /// </summary>
        DateTime m_time = DateTime.Now;
        List<string> m_records = new List<string>();
        ESceneRecorderPlayMode m_playMode = ESceneRecorderPlayMode.Unknown;

        SceneRecorderEvent _onRecordingStateChange = null;
        public SceneRecorderEvent onRecordingStateChange
        {
            get
            {
                return _onRecordingStateChange;
            }
            set
            {
                _onRecordingStateChange = value;
            }
        }

        public bool isRecording
        {
            get
            {
                return m_isRecording;
            }
        }

        public string pid
        {
            get
            {
                return m_pid;
            }
        }
        public ESceneRecorderPlayMode playMode
        {
            get
            {
                return m_playMode;
            }
            set
            {
                m_playMode = value;
            }
        }

        public void Start(string pid)
        {
            // Stop is called first only to reset the pid and the flag; it raises no callback, so a
            // restart fires Recording just once.
            Stop();
            m_records.Clear();
            m_pid = pid;
            m_isRecording = true;
            m_time = DateTime.Now;
            if (_onRecordingStateChange != null)
            {
                _onRecordingStateChange(ESceneRecorderState.Recording);
            }
        }
        public void Stop()
        {
            m_pid = "";
            m_isRecording = false;
        }

        public void Add(string uid, string strValue, bool bOverwriteLastValue = false, int duration = -1)
        {
            if (m_isRecording == true)
            {
                bool bAddNewValue = true;
                if (m_records.Count > 0)
                {
                    if (bOverwriteLastValue == true)
                    {
                        // With at least one triple stored, Count - 3 is the id of the last entry
                        // and Count - 2 its value; only the value is replaced, and the stored
                        // duration is kept.
                        if (uid == m_records[m_records.Count - 3])
                        {
                            m_records[m_records.Count - 2] = strValue;
                            bAddNewValue = false;
                        }
                    }
                }
                if (bAddNewValue == true)
                {
                    {
                        m_records.Add(uid);
                        m_records.Add(strValue);
                        if (duration < 0)
                        {
                            // Elapsed time since m_time, truncated by the cast; an Add 1500.7 ms
                            // after Start stores "1500".
                            m_records.Add(((UInt32)(DateTime.Now - m_time).TotalMilliseconds).ToString());
                        }
                        else
                        {
                            m_records.Add(duration.ToString());
                        }
                    }
                }
                // Runs for overwrites too, so the next measured duration starts from this call.
                m_time = DateTime.Now;
            }
        }
        public string ToLogicString()
        {
            string strRecord = "{\"records\":[";
            for (int i = 0; i < m_records.Count; i += 3)
            {
                strRecord += "{\"pid\":\"" + m_records[i + 0] + "\",\"value\":\"" + m_records[i + 1] + "\",\"ms_duration\":\"" + m_records[i + 2] + "\"}";
                if (i < m_records.Count - 3)
                {
                    strRecord += ",";
                }
            }
            // The play mode is appended as an extra array element after the records.
            strRecord += (m_records.Count > 0 ? "," : "") + "{\"playMode\":\"" + ((int)m_playMode).ToString() + "\"}";
            strRecord += "]}";
            return strRecord;
        }
        /// <summary>
        /// Drops the records only; the pid and the recording flag stay as they are.
        /// </summary>
        public void Clear()
        {
            m_records.Clear();
        }
        public override string ToString()
        {
            string strRecord = "{\"pid\":\"" + m_pid + "\",\"records\":[";
            for (int i = 0; i < m_records.Count; i += 3)
            {
                strRecord += "{\"pid\":\"" + m_records[i + 0] + "\",\"value\":\"" + m_records[i + 1] + "\",\"ms_duration\":\"" + m_records[i + 2] + "\"}";
                if (i < m_records.Count - 3)
                {
                    strRecord += ",";
                }
            }
            strRecord += (m_records.Count > 0 ? "," : "") + "{\"playMode\":\"" + ((int)m_playMode).ToString() + "\"}";
            strRecord += "]}";
            return strRecord;
        }

        public void Abort()
        {
            m_pid = "";
            m_isRecording = false;
            if (_onRecordingStateChange != null)
            {
                _onRecordingStateChange(ESceneRecorderState.Stop);
            }
        }
    }
}
