/*
 * Defines the control nodes of the scene graph, each a Base subclass holding one typed value: a
 * byte, float, uint, string, date, seek state, or a mode plus a 168-entry float schedule. Values
 * move two ways. SetValue(IFrame) applies an incoming protocol frame, decodes it by its value type
 * and notifies the callback with EChanger.Eve. The typed SetValue overloads change the value
 * locally, mark the node as waiting for a response, notify with EChanger.Model and, in several
 * nodes, add the value to the scene recorder while it records. Clone resets a fresh node with Init
 * and then fills it through CopyFrom, whose final typed SetValue call sends the copied value
 * through that same change path.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace syvelin.Eden
{
	//--------------------------------------------------------------------------
	// SceneGraph
	//--------------------------------------------------------------------------
	public partial class SceneGraph
	{		
		//----------------------------------------------------------------------
		// InfoText
		//----------------------------------------------------------------------
		public partial class InfoText : Base
		{
			/// <summary>
			/// Runs base handling first, then decodes the frame. The value and callback change only
			/// for UChar frames, and the callback fires on every such frame even when the byte is
			/// unchanged.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
				
				// A frame of Physical or Response scope ends the wait started by a local SetValue.
				// Frames of any other scope leave the waiting flag as it was. Every node in this
				// file repeats this check.
				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				// A frame of any other value type still passes through base.SetValue but changes
				// neither the value nor the callback.
				if(frame.typeValue==EValue.UChar)
				{
					m_value=frame.GetAsUChar();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			/// <summary>
			/// Acts only when the byte actually changes, so setting 7 twice fires the callback
			/// once. Unlike the float controls, this setter writes nothing to the scene recorder.
			/// </summary>
			public void SetValue(byte value)
			{
				if(m_value!=value)
				{
					m_value=value;
					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
				}
			}			
			/// <summary>
			/// Renders the byte in decimal, for example 200 becomes "200".
			/// </summary>
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Slider
		//----------------------------------------------------------------------
		public class Slider : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Slider; }
			}
		
			/// <summary>
			/// Settings for the slider's range and display: bounds, step, digit count, suffix and
			/// label flag. SetValue stores its value as given and does not apply min, max or step.
			/// </summary>
			public bool noLabel=false;
			public float min=0;
			public float max=0;
			public float step=0;
			public int digits=0;
			public string suffix="";
			/// <summary>
			/// Init clears this list in place. CopyFrom replaces it with a new list.
			/// </summary>
			public List<float> ranges=new List<float>();
			
			public Slider(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Returns every field to its default. Clone calls this before CopyFrom, so any field
			/// CopyFrom skips keeps these defaults.
			/// </summary>
			public override void Init()
			{
				base.Init();

				noLabel	= false;
				min		= 0;
				max		= 0;
				step	= 0;
				digits	= 0;
				suffix	= "";

				m_value	= 0;
				ranges.Clear();
			}
			
			/// <summary>
			/// The base part is always copied. The slider fields are copied only when the source
			/// really is a Slider; any other node type leaves them at their current values.
			/// </summary>
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Slider source=node as Slider;
				
				if(source!=null)
				{
					noLabel		= source.noLabel;
					min			= source.min;			
					max			= source.max;			
					step		= source.step;			
					digits		= source.digits;
					suffix		= source.suffix;
					// Copies the list, so the copy and the source each own their ranges list. The
					// Tuner and Thermostat copies below clone their TextFormat entries too.
					ranges		= new List<float>(source.ranges);
					
					// Goes through the public setter, so the float comparison decides what
					// happens. If the source value is 0 and this node was just reset by Init,
					// nothing fires. If the source holds 12.5, the setter stores it, sets the
					// waiting flag, fires the Model callback and records "12.5" when the recorder
					// is running.
					SetValue(source.value);
				}
			}
			
			/// <summary>
			/// The order matters. Init first clears any defaults, then CopyFrom overwrites them
			/// with the source values.
			/// </summary>
			public override Base Clone()
			{
				Slider node=new Slider(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[Slider] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			/// <summary>
			/// Changed only by the two SetValue overloads. Outside code reads it through the value
			/// property.
			/// </summary>
			private float m_value=0;
			
			public float value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Only Float frames update the slider value. The callback fires on each one, whether
			/// or not the value changed.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}

				if(frame.typeValue==EValue.Float)
				{
					m_value=frame.GetAsFloat();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}

			/// <summary>
			/// Uses exact float equality, so 20.0 followed by 20.0 is a no-op, while any difference
			/// in the last bit counts as a change.
			/// </summary>
			public void SetValue(float value)
			{
				if(m_value!=value)
				{
					m_value	=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					// Recording happens only when the scene has a recorder and it is currently
					// recording. The value is stored as float.ToString() text under this node's
					// reference, and that text follows the current culture's number format.
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}
			
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Tuner
		//----------------------------------------------------------------------
		public class Tuner : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Tuner; }
			}
			
			public bool noLabel=false;
			public float min=0;
			public float max=0;
			public float step=0;
			/// <summary>
			/// Init later sets digits to 0. Any Tuner that goes through Init, including every
			/// clone, starts with 0 rather than this initializer's 1, unless CopyFrom copies a
			/// value in.
			/// </summary>
			public int digits=1;
			public string suffix="";
			/// <summary>
			/// The whole list can be replaced through the setter. Init does not clear it, so it
			/// survives a reset.
			/// </summary>
			public List<TextFormat> TextFormat
			{
				get { return _textFormat; }
				set { _textFormat=value; }
			}
			private List<TextFormat> _textFormat = new List<TextFormat>();

			public Tuner(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Unlike Slider.Init, this leaves the TextFormat list untouched.
			/// </summary>
			public override void Init()
			{
				base.Init();

				noLabel	= false;
				min		= 0;
				max		= 0;
				step	= 0;
				digits	= 0;
				suffix	= "";

				m_value	= 0;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Tuner source=node as Tuner;
				
				if(source!=null)
				{
					noLabel		= source.noLabel;
					min			= source.min;			
					max			= source.max;			
					step		= source.step;			
					digits		= source.digits;
					suffix		= source.suffix;
					
					// A new list replaces the current one rather than being filled in place. Any
					// list a caller fetched earlier through the getter keeps its old contents.
					List<TextFormat> textFormatCopy = new List<TextFormat>();
					foreach(TextFormat tf in source.TextFormat)
					{
    					textFormatCopy.Add(tf.Clone());
					}
		
					this.TextFormat = textFormatCopy;
					
					// Same path as the Slider copy: the value is stored, and the Model callback
					// and recording happen only when it differs from the current one.
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				Tuner node=new Tuner(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[Tuner] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private float m_value=0;
			
			public float value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Decodes Float frames only, as Slider does. Other value types reach the base handler
			/// alone.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}

				if(frame.typeValue==EValue.Float)
				{
					m_value=frame.GetAsFloat();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}

			/// <summary>
			/// Exact comparison, waiting flag, Model callback and recording, all as in
			/// Slider.SetValue(float).
			/// </summary>
			public void SetValue(float value)
			{
				if(m_value!=value)
				{
					m_value	=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Thermostat
		//----------------------------------------------------------------------
		public class Thermostat : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Thermostat; }
			}
			
			public float min=0;
			public float max=0;
			public float step=0;
			/// <summary>
			/// Format list for display. Init leaves it alone, and CopyFrom swaps in a new list of
			/// cloned entries.
			/// </summary>
			public List<TextFormat> TextFormat
			{
				get { return _textFormat; }
				set { _textFormat = value; }
			}
			private List<TextFormat> _textFormat = new List<TextFormat>();
		
			public Thermostat(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Resets bounds, step and value. TextFormat is kept.
			/// </summary>
			public override void Init()
			{
				base.Init();

				min		= 0;
				max		= 0;
				step	= 0;

				m_value	= 0;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Thermostat source=node as Thermostat;
				
				if(source!=null)
				{
					min			= source.min;			
					max			= source.max;			
					step		= source.step;
					
					List<TextFormat> textFormatCopy = new List<TextFormat>();
					foreach(TextFormat tf in source.TextFormat)
					{
    					textFormatCopy.Add(tf.Clone());
					}
		
					this.TextFormat = textFormatCopy;
					
					// Routed through the setter, so the Model callback and recording fire only
					// when the copied value differs from the reset value of 0.
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				Thermostat node=new Thermostat(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[Thermostat] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private float m_value=0;
			
			public float value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Float frames replace the setpoint and always fire the Eve callback.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}

				if(frame.typeValue==EValue.Float)
				{
					m_value=frame.GetAsFloat();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}

			/// <summary>
			/// Records the new setpoint while the scene recorder is running, the same as Slider.
			/// </summary>
			public void SetValue(float value)
			{
				if(m_value!=value)
				{
					m_value	=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// TimedThermostat
		//----------------------------------------------------------------------
		public class TimedThermostat : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.TimedThermostat; }
			}
			
			/// <summary>
			/// Bounds and step for the schedule entries. Neither setter applies them.
			/// </summary>
			public float min=0;
			public float max=0;
			public float step=0;
			
			public TimedThermostat(Scene scene)
				: base (scene)
			{
			}
			
			public override void Init()
			{
				base.Init();

				min					= 0;
				max					= 0;
				step				= 0;
				
				m_mode				= 0;
				// Allocates a new zeroed schedule instead of clearing the old one, so any array a
				// caller obtained earlier from temperatures stops tracking this node.
				m_temperatures		= new float[168];
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				TimedThermostat source=node as TimedThermostat;
				
				if(source!=null)
				{
					min				= source.min;			
					max				= source.max;			
					step			= source.step;			
					
					// Because m_mode is assigned directly here, the SetValue(source.mode) call
					// below finds no difference and returns with no callback and no recording.
					m_mode			= source.mode;
					// A fresh 168-entry array is allocated here, and SetValue below copies the
					// source schedule into it.
					m_temperatures	= new float[m_temperatures.Length];
					
					// The schedule is compared with the freshly zeroed array. It is copied element
					// by element only if some entry differs, and that also sets the waiting flag
					// and fires the Model callback.
					SetValue(source.temperatures);
					SetValue(source.mode);
				}
			}
			
			public override Base Clone()
			{
				TimedThermostat node=new TimedThermostat(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[TimedThermostat] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private byte m_mode=0;
			/// <summary>
			/// Holds 168 entries, indexed as 24 * day + hour. The per-hour setter relies on this
			/// layout.
			/// </summary>
			private float[] m_temperatures=new float[168];
			
			public byte mode
			{
				get { return m_mode; }
			}
			
			/// <summary>
			/// Returns the live array, not a copy. Writing into it changes the schedule without
			/// setting the waiting flag or firing any callback.
			/// </summary>
			public float[] temperatures
			{
				get { return m_temperatures; }
			}
			
			/// <summary>
			/// Two payload shapes are handled. A UChar frame carries only the mode. BinaryData
			/// carries the mode followed by raw schedule bytes. Frames of other value types only
			/// pass through the base handler.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}

				switch(frame.typeValue)
				{
				//....................................
				case EValue.UChar:
					m_mode=frame.GetAsUChar();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
					break;
				//....................................
				case EValue.BinaryData:
					// Checks the frame's window before reading. An empty payload, a negative
					// start, or a window running past the buffer drops the frame with no change
					// and no callback. The sum is taken as long so that a huge start plus size
					// cannot overflow int and slip past the check.
					int start=(int)frame.dataPtrIndex;
					int size=(int)frame.dataSize;
					if((size<1) || (start<0) || ((long)start+size>frame.bufferPtr.Length))
					{
						break;
					}
					// The first payload byte is the mode. Everything after it is schedule data.
					m_mode=frame.bufferPtr[start];
					// Caps the copy at the array's 672 bytes (168 floats of 4 bytes). With size
					// 673 the whole schedule is replaced. With size 9, the 8 bytes fill entries 0
					// and 1 and the rest keep their old values. Bytes are copied raw, in the
					// machine's native float layout.
					int count=Math.Min(size-1,Buffer.ByteLength(m_temperatures));
					Buffer.BlockCopy(frame.bufferPtr,start+1,m_temperatures,0,count);

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
					break;
				//....................................
				}
			}

			/// <summary>
			/// Only the mode is written to the scene recorder. Schedule changes never are.
			/// </summary>
			public void SetValue(byte mode)
			{
				if(m_mode!=mode)
				{
					m_mode	=mode;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_mode.ToString(),false);
						}
					}
				}
			}
			
			/// <summary>
			/// Reads the first 168 entries of the given array, so a shorter array throws
			/// IndexOutOfRangeException. Values are copied into the node's own array, so the caller
			/// may reuse its array afterwards.
			/// </summary>
			public void SetValue(float[] temperatures)
			{
				bool identical=true;
				for(int i=0;i<m_temperatures.Length;i++)
				{
					if(m_temperatures[i]!=temperatures[i])
					{
						identical=false;
						break;
					}
				}
				if(!identical)
				{
					for(int i=0;i<m_temperatures.Length;i++)
					{
						m_temperatures[i]=temperatures[i];
					}
					
					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
				}
			}
			
			/// <summary>
			/// Day and hour map to index 24 * iDay + iHour, so day 2 at hour 5 is index 53. An
			/// index outside 0 to 167 throws. An hour of 24 on day 0 lands on day 1 at hour 0.
			/// </summary>
			public void SetValue(int iDay,int iHour,float value)
			{
				int index=24 * iDay + iHour;
				if(m_temperatures[index]!=value)
				{
					m_temperatures[index]=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
				}
			}

			/// <summary>
			/// Reports only the mode. The schedule does not appear in the text.
			/// </summary>
			public override string ValueToString()
			{
				return m_mode.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Scenario
		//----------------------------------------------------------------------
		public class Scenario : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Scenario; }
			}
			
			public bool isHardware=false;
			
			public Scenario(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Resets both the flag and the byte value. Clone then copies them from the source.
			/// </summary>
			public override void Init()
			{
				base.Init();
				isHardware=false;
				m_value=0;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Scenario source=node as Scenario;
				
				if(source!=null)
				{
					isHardware=source.isHardware;
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				Scenario node=new Scenario(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[Scenario] type={0},reference={1},name={2},gfxStyle{3}",eType,reference,name,eGfxStyle);
			}
			
			private byte m_value=0;
			
			public byte value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Only UChar frames change the value, and each one fires the Eve callback.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.UChar)
				{
					m_value=frame.GetAsUChar();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			/// <summary>
			/// Despite the parameter's name, this sets the single byte value. The waiting flag,
			/// Model callback and recording behave as in the other controls.
			/// </summary>
			public void SetValue(byte mode)
			{
				if(m_value!=mode)
				{
					m_value=mode;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}
			
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// RGBLight
		//----------------------------------------------------------------------
		public class RGBLight : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.RGBLight; }
			}
			
			/// <summary>
			/// CopyFrom copies this reference, so a clone and its source share the same Switch
			/// instance. Init sets it back to null.
			/// </summary>
			public Switch virtualPower=null;
			
			public RGBLight(Scene scene)
				: base (scene)
			{
			}
			
			public override void Init()
			{
				base.Init();
				virtualPower=null;
				m_value=0;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				RGBLight source=node as RGBLight;
				
				if(source!=null)
				{
					virtualPower=source.virtualPower;
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				RGBLight node=new RGBLight(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[RGBLight] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private uint m_value=0;
			
			public uint value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Accepts only UInt frames. A frame with any other value type leaves the value and
			/// callback untouched.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.UInt)
				{
					m_value=frame.GetAsUInt();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			/// <summary>
			/// Changes are compared as whole uint values. The recorder stores the decimal form, for
			/// example 16711680 stays "16711680".
			/// </summary>
			public void SetValue(uint value)
			{
				if(m_value!=value)
				{
					m_value=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}
			
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// ColorPreset
		//----------------------------------------------------------------------
		public class ColorPreset : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.ColorPreset; }
			}
			
			public ColorPreset(Scene scene)
				: base (scene)
			{
			}
			
			public override void Init()
			{
				base.Init();
				m_value=0;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				ColorPreset source=node as ColorPreset;
				
				// Only the value is copied, and only through the setter, so a source value of 0
				// copied onto a reset node fires nothing.
				if(source!=null)
				{
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				ColorPreset node=new ColorPreset(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[ColorPreset] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private uint m_value=0;
			
			public uint value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// Same decoding as RGBLight: UInt frames replace the value and always fire the Eve
			/// callback.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.UInt)
				{
					m_value=frame.GetAsUInt();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			public void SetValue(uint value)
			{
				if(m_value!=value)
				{
					m_value=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,m_value.ToString(),false);
						}
					}
				}
			}
			
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// IPCamera
		//----------------------------------------------------------------------
		public class IPCamera : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.IPCamera; }
			}
			
			public IPCamera(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Only the raw string is reset. The parsed url, image URL and format keep whatever the
			/// last frame set.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_value="";
			}
			
			public override string ToString()
			{
				return string.Format("[IPCamera] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private string m_value="";
			
			public string value
			{
				get { return m_value; }
			}
			
			private string m_url="";
			
			public string url
			{
				get { return m_url; }
			}
			
			private string m_url_image="";
			
			public string image_url
			{
				get { return m_url_image; }
			}
			
			private EIPCameraFormat m_format=EIPCameraFormat.Unknown;
			
			public EIPCameraFormat format
			{
				get { return m_format; }
			}
			
			/// <summary>
			/// Connection settings with defaults of true and 500. Nothing in this file reads them.
			/// </summary>
			private bool _useTCP = true;

			public bool useTCP
			{
				get { return _useTCP; }
				set { _useTCP = value; }
			}

			private int _buffer = 500;

			public int buffer
			{
				get { return _buffer; }
				set { _buffer = value; }
			}

			/// <summary>
			/// For a CharString frame, the raw text is stored first and then parsed as XML, and the
			/// callback fires afterwards whether or not parsing succeeded.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.CharString)
				{
					m_value=frame.GetAsString();
					
					// The payload is a sequence of sibling elements. Wrapping it in a single root
					// element lets it parse as one document, for example
					// "<url>a</url><format>jpeg</format>" becomes
					// "<m><url>a</url><format>jpeg</format></m>".
					string xml = "<m>"+m_value+"</m>";
					
					try
					{
						XmlDocument xDoc=syvelinXml.Parse(xml);
						if(xDoc!=null)
						{
							XmlNodeList xNodes=xDoc.DocumentElement.ChildNodes;
							// Only elements named url, url_image and format are read. Any field
							// whose element is missing from the payload keeps its previous value,
							// and an element with no child node leaves its field unchanged.
							foreach(XmlNode xNode in xNodes)
							{
								string nodeName=syvelinXml.GetNodeName(xNode);
								if(nodeName=="url")
								{
									if(xNode.FirstChild!=null)
									{
										m_url=syvelinXml.GetNodeValue(xNode.FirstChild);
									}
								}
								else if(nodeName=="url_image")
								{
									if(xNode.FirstChild!=null)
									{
										m_url_image=syvelinXml.GetNodeValue(xNode.FirstChild);
									}
								}
								else if(nodeName=="format")
								{
									if(xNode.FirstChild!=null)
									{
										string format=syvelinXml.GetNodeValue(xNode.FirstChild);
										// Matching is exact and case-sensitive, so "JPEG" or an
										// unlisted text sets the format to Unknown.
										switch(format)
										{
											case "mjpeg": 	m_format=EIPCameraFormat.Mjpeg; 	break;
											case "jpeg": 	m_format=EIPCameraFormat.Jpeg; 		break;
											case "mpeg4": 	m_format=EIPCameraFormat.Mpeg4; 	break;
											case "auto": 	m_format=EIPCameraFormat.Auto; 		break;
											default: 		m_format=EIPCameraFormat.Unknown;	break;
										}
									}
								}
							}
						}
						xDoc=null;
					}
					catch(Exception ex)
					{
						// Parse errors are only written to the console. Fields already updated
						// before the error stay updated.
						Console.WriteLine(ex);
					}

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}

			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// IPCameraImage
		//----------------------------------------------------------------------
		public class IPCameraImage : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.IPCameraImage; }
			}
			
			public IPCameraImage(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Resets the URL to empty. Outside code sets it directly through the url property.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_url="";
			}
			
			public override string ToString()
			{
				return string.Format("[IPCameraImage] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private string m_url="";
			
			public string url
			{
				get { return m_url; }
				set { m_url=value; }
			}

			/// <summary>
			/// This node's value text is simply its URL.
			/// </summary>
			public override string ValueToString()
			{
				return m_url.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Web
		//----------------------------------------------------------------------
		public class Web : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Web; }
			}
			
			public Web(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Only the raw string is reset. The parsed url and format stay until the next frame
			/// replaces them.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_value="";
			}
			
			public override string ToString()
			{
				return string.Format("[Web] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private string m_value="";
			
			public string value
			{
				get { return m_value; }
			}
			
			private string m_url="";
			
			public string url
			{
				get { return m_url; }
			}
			
			private string m_format="";
			
			public string format
			{
				get { return m_format; }
			}
			
			/// <summary>
			/// Same parsing scheme as IPCamera, except the format text is stored as is instead of
			/// being mapped to an enum.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.CharString)
				{
					m_value=frame.GetAsString();
					
					string xml = "<m>"+m_value+"</m>";
					
					try
					{
						XmlDocument xDoc=syvelinXml.Parse(xml);
						if(xDoc!=null)
						{
							XmlNodeList xNodes=xDoc.DocumentElement.ChildNodes;
							foreach(XmlNode xNode in xNodes)
							{
								string nodeName=syvelinXml.GetNodeName(xNode);
								if(nodeName=="url")
								{
									if(xNode.FirstChild!=null)
									{
										m_url=syvelinXml.GetNodeValue(xNode.FirstChild);
									}
								}
								else if(nodeName=="format")
								{
									if(xNode.FirstChild!=null)
									{
										m_format=syvelinXml.GetNodeValue(xNode.FirstChild);
									}
								}
							}
						}
						xDoc=null;
					}
					catch(Exception ex)
					{
						Console.WriteLine(ex);
					}

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			/// <summary>
			/// Reports the parsed URL, not the raw frame text.
			/// </summary>
			public override string ValueToString()
			{
				return m_url.ToString();
			}
		}
		//----------------------------------------------------------------------
		// Seeker
		//----------------------------------------------------------------------
		public class Seeker : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Seeker; }
			}
			
			/// <summary>
			/// Both sub-nodes are created in the constructor, so they are non-null from the start.
			/// Init resets them, and CopyFrom replaces them with independent clones of the source's
			/// nodes.
			/// </summary>
			public Scenario prev=null;
			public Scenario next=null;
			
			public Seeker(Scene scene)
				: base (scene)
			{
				prev=new Scenario(scene);
				next=new Scenario(scene);
			}
			
			public override void Init()
			{
				base.Init();
				prev.Init();
				next.Init();
				m_value=ESeekerValue.Idle;
			}
			
			public override void CopyFrom(Base node)
			{
				base.CopyFrom(node);
				
				Seeker source=node as Seeker;
				
				if(source!=null)
				{
					prev=(Scenario)source.prev.Clone();
					next=(Scenario)source.next.Clone();
					SetValue(source.value);
				}
			}
			
			public override Base Clone()
			{
				Seeker node=new Seeker(scene);
				node.Init();
				node.CopyFrom(this);
				return(node);
			}
			
			public override string ToString()
			{
				return string.Format("[Seeker] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private ESeekerValue m_value=ESeekerValue.Idle;
			
			public ESeekerValue value
			{
				get { return m_value; }
			}
			
			/// <summary>
			/// A UChar frame is matched to a direction by comparing its parameter ID with the prev
			/// node's reference. A match maps to Prev, and every other parameter, including next's,
			/// maps to Next. Zero means Stop and any nonzero byte means Play, so a value of 3 on
			/// next's parameter gives NextPlay.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);

				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.UChar)
				{
					byte value=frame.GetAsUChar();
					
					if(prev.reference==frame.parameterID.ToString())
					{
						if(value==0)
						{
							m_value=ESeekerValue.PrevStop;
						}
						else
						{
							m_value=ESeekerValue.PrevPlay;
						}
					}
					else
					{
						if(value==0)
						{
							m_value=ESeekerValue.NextStop;
						}
						else
						{
							m_value=ESeekerValue.NextPlay;
						}
					}

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			/// <summary>
			/// The recorder stores the enum's integer value, not its name.
			/// </summary>
			public void SetValue(ESeekerValue value)
			{
				if(m_value!=value)
				{
					m_value=value;

					m_isWaitingResponse=true;
					
					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Model);
					}
					
					if(scene.sceneRecorder!=null)
					{
						if(scene.sceneRecorder.isRecording)
						{
							scene.sceneRecorder.Add(reference,((int)m_value).ToString(),false);
						}
					}
				}
			}
			
			public override string ValueToString()
			{
				return ((int)m_value).ToString();
			}
		}
		//----------------------------------------------------------------------
		// Chart
		//----------------------------------------------------------------------
		public class Chart : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.Chart; }
			}
			
			/// <summary>
			/// Links to the chart's date, view and data-receive controls. Init does not reset them.
			/// </summary>
			public DatePicker dateSelector=null;
			public Combo viewSelector=null;
			public Pulse enableDataReceive=null;
			public EChartViewType defaultView = EChartViewType.Unknown;
			
			public Chart(Scene scene)
				: base (scene)
			{
			}
			
			public override void Init()
			{
				base.Init();
				m_value="";
			}
			
			public override string ToString()
			{
				return string.Format("[Chart] type={0},reference={1},name={2}",eType,reference,name);
			}

			public int refreshTime = 0;
			
			private string m_value="";
			
			public string value
			{
				get { return m_value; }
			}

			/// <summary>
			/// CharString frames replace the stored text and fire the Eve callback. Other value
			/// types leave it unchanged.
			/// </summary>
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
								
				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.CharString)
				{
					m_value=frame.GetAsString();

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
			
			public void SetValue(string value)
			{
			}
			
			public override string ValueToString()
			{
				return m_value.ToString();
			}
		}
		//----------------------------------------------------------------------
		// DatePicker
		//----------------------------------------------------------------------
		public partial class DatePicker : Base
		{
			public override SceneGraph.EType eType
			{
				get { return SceneGraph.EType.DatePicker; }
			}
			
			public DatePicker(Scene scene)
				: base (scene)
			{
			}
			
			/// <summary>
			/// Resets to the current local date and time, and the same fallback applies when a
			/// frame cannot be parsed.
			/// </summary>
			public override void Init()
			{
				base.Init();
				m_value=DateTime.Now;
			}
			
			public override string ToString()
			{
				return string.Format("[DatePicker] type={0},reference={1},name={2}",eType,reference,name);
			}
			
			private DateTime m_value=DateTime.Now;
			
			public DateTime value
			{
				get { return m_value; }
			}
			
			public override void SetValue(IFrame frame)
			{
				base.SetValue(frame);
								
				if((frame.scope==EProtocolDataFrameScope.Physical)
				|| (frame.scope==EProtocolDataFrameScope.Response))
				{
					m_isWaitingResponse=false;
				}
				
				if(frame.typeValue==EValue.CharString)
				{
					string s=frame.GetAsString(); // Format "dd/mm/yyyy"
					int year=0;
					int month=0;
					int day=0;
					try
					{
						// Fixed positions are used: characters 0 to 1 for the day, 3 to 4 for the
						// month and 6 to 9 for the year. The characters at positions 2 and 5 are
						// never checked. A string that is too short, a non-numeric field, or an
						// impossible day for its month throws, and the catch replaces the value
						// with the current time. The callback still fires in every case.
						day=Int32.Parse(s.Substring(0,2));
						month=Int32.Parse(s.Substring(3,2));
						year=Int32.Parse(s.Substring(6,4));
						m_value=new DateTime(year,month,day);
					}
					catch(Exception)
					{
						m_value=DateTime.Now;
					}

					if(m_onValueChangeCallback!=null)
					{
						m_onValueChangeCallback(this,EChanger.Eve);
					}
				}
			}
		}
	}
}
