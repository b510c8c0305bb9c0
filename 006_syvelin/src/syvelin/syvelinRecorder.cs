/*
 * Records a sequence of value changes for one target while recording is on, then renders them as
 * JSON text. Records sit in a flat list as triples of uid, value and milliseconds since the
 * previous Add or Start.
 */
using System;
using System.Collections.Generic;

namespace syvelin
{
	public class syvelinRecorder : syvelinIRecorder
	{
		public bool isRecording
		{
			get
			{
				return m_isRecording;
			}
		}
		public uint pid
		{
			get
			{
				return m_pid;
			}
		}
		private bool m_isRecording = false;
		private uint m_pid = 0;
		private DateTime m_time = DateTime.Now;
		private List<string> m_records = new List<string>();

		public syvelinRecorder()
		{

		}
		public void Start(uint pid)
		{
			// Stop resets pid and the flag; records from the previous run are dropped here by
			// Clear, not by Stop.
			Stop();
			m_records.Clear();
			m_pid = pid;
			m_isRecording = true;
			m_time = DateTime.Now;
		}
		public void Stop()
		{
			m_pid = 0;
			m_isRecording = false;
		}

		public void Add(uint uid, string strValue)
		{
			if (m_isRecording)
			{
				Boolean bAddNew = true;
				if (m_records.Count > 0)
				{
					// Records always grow in triples, so Count - 3 holds the last uid. A repeated
					// uid overwrites that value and keeps its first duration. Example: Start at 0,
					// then Add(5,"a") at 200 ms, Add(5,"b") at 300 ms and Add(7,"c") at 450 ms
					// give 5/b/200, then 7/c/150.
					if (uid.ToString() == m_records[m_records.Count - 3] )
					{
						m_records[m_records.Count - 2] = strValue;
						bAddNew = false;
					}
				}
				if (bAddNew)
				{
					m_records.Add(uid.ToString());
					m_records.Add(strValue);
					m_records.Add(((UInt32)(DateTime.Now - m_time).TotalMilliseconds).ToString());
				}
				m_time = DateTime.Now;
			}
		}
		public string ToLogicString()
		{
			string s = "{\"records\":[";
			for (var i = 0; i < m_records.Count; i += 3)
			{
				// Each triple's uid is written under the key pid; values are not escaped.
				s += "{\"pid\":\"" + m_records[i] + "\",\"value\":\"" + m_records[i + 1] + "\",\"ms_duration\":\"" + m_records[i + 2] + "\"}";
				if (i < (m_records.Count - 3))
				{
					s += ",";
				}
			}
			return s + "]}";

		}

		public void Clear()
		{
			m_records.Clear();
		}

		public override string ToString()
		{
			string s = "{\"pid\":\"" + m_pid.ToString() + "\",\"records\":[";
			for (var i = 0; i < m_records.Count; i += 3)
			{
				s += "{\"pid\":\"" + m_records[i] + "\",\"value\":\"" + m_records[i + 1] + "\",\"ms_duration\":\"" + m_records[i + 2] + "\"}";
				if (i < (m_records.Count - 3))
				{
					s += ",";
				}
			}
			return s + "]}";

		}
	}



}
