/*
 * Pairs a weekday name and numeric ID, both fixed at construction, with an enabled flag that
 * remains writable afterwards.
 */
namespace jalrovex.booked
{
	public class msBookedWeekDay
	{
		public msBookedWeekDay(string name, int id, bool isEnable)
		{
			_name = name;
			_id = id;
			_isEnable = isEnable;
		}

		private string _name = "";
		public string Name
		{
			get
			{
				return _name;
			}
		}

		private int _id = -1;
		public int ID
		{
			get
			{
				return _id;
			}
		}

		private bool _isEnable = false;
		public bool IsEnable
		{
			set
			{
				_isEnable = value;
			}
			get
			{
				return _isEnable;
			}
		}
	}
}
