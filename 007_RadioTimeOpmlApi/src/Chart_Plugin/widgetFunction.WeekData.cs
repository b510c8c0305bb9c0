/*
 * Turns one week of sensor readings into per-step increases and returns those deltas, followed by
 * their minimum and maximum.
 */
using System;
using System.Collections.Generic;
using Logic.Components.EVE;
namespace Chart_Plugin
{
	public partial class widgetFunction:Logic.Components.WidgetBase, IDisposable
	{

		public List<double> getWeekData (DateTime date)
		{
			if (recoderParameter1 == null) {
				return null;
			}
			Console.WriteLine (data1.componentToRecord.parameterName);

			List<dynamic> list = null;
			try {

				list = data1.readOneWeekFromDateSensor (date);
			} catch {
				return null;
			}

			double min = 0;
			double max = 0;


			List<double> values = new List<double> ();
			if (list.Count > 0) {

				try {


					// The first reading is only a baseline. For readings 5,7,0,3,4 the deltas are
					// 2,0,0,1: a zero resets the count, and the next nonzero reading starts it
					// again.
					double lastValue = list [0].value;

					for (int i = 1; i < list.Count; i++) {

						if (list [i].value != 0 && lastValue == 0) {
							lastValue = list [i].value;
							values.Add (0);
						} else if (list [i].value <= 0) {
							lastValue = 0;
							values.Add (0);
						} else {
							values.Add (list [i].value - lastValue);
							lastValue = list [i].value;
						}

						if (values [i - 1] > max)
							max = values [i - 1];
						if (values [i - 1] < min)
							min = values [i - 1];
						

					}
				} catch {
					Console.WriteLine ("Data error in prepareDayData");
				}

				// Min and max start at 0, so these last two entries always bracket zero; an empty
				// week gives an empty list.
				values.Add (min);
				values.Add (max);



			}



			return values;
		}


	}
}
