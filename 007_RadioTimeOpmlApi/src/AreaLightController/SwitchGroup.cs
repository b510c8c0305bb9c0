/*
 * Keeps a set of switches in step: when any member reports turning on or off, every member is
 * switched the same way and the group raises its own toON or toOFF event. The state property
 * reports whether any member is active, and Add blocks until a new switch's value can be read.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;
using GarvoTix;
using System.Threading;

namespace AreaLightController
{
	public class SwitchGroup
	{
		private List<EVESwitch> switches = new List<EVESwitch>();

		public event EventHandler toON;
		public event EventHandler toOFF;


		/// <summary>
		/// True as soon as one member reports active; an empty group reads as false.
		/// </summary>
		public bool state
		{
			get
			{
				bool tmp = false;

				foreach (EVESwitch s in switches)
				{
					if (s.isActive())
					{
						tmp = true;
						break;
					}
				}

				return tmp;
			}
		}

		public void Add(EVESwitch c)
		{
			switches.Add(c);
			c.toON += c_toON;
			c.toOFF += c_toOFF;

			bool b = false;
			// Retries reading value every 100 ms until it stops throwing, so Add can block
			// indefinitely; it also sleeps once after success.
			while (!b)
			{
				try
				{
					object o = c.value;
					b = true;
				}
				catch(Exception err)
				{
					var st = new System.Diagnostics.StackTrace(err, true);
					var frame = st.GetFrame(0);
					int line = frame.GetFileLineNumber();
				}
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Any member's change drives the whole group, including the sender.
		/// </summary>
		void c_toOFF(object sender, ComponentChangeEventArgs ca)
		{
			OFF();
		}

		void c_toON(object sender, ComponentChangeEventArgs ca)
		{
			ON();
		}

		// Sets all devices in the group to ON
		public void ON()
		{
			// Only members whose component type is EVESwitch are switched.
			foreach (EVEParameter c in switches)
			{
				if (c.EVEComponentType == EVEComponentTypes.EVESwitch)
				{
					EVESwitch sw = (EVESwitch)c;
					sw.ON(null, 0);
				}
			}
			if (toON != null) toON(this, EventArgs.Empty);
		}

		// Sets all devices in the group to off
		public void OFF()
		{
			foreach (EVEParameter c in switches)
			{

				if (c.EVEComponentType == EVEComponentTypes.EVESwitch)
				{
					EVESwitch sw = (EVESwitch)c;
					sw.OFF(null, 0);
				}
			}
			if (toOFF != null) toOFF(this, EventArgs.Empty);
		}

	}
}
