/*
 * Pairs an accessory's ID with a requested quantity and renders both as a JSON object, with the ID
 * text inserted unquoted.
 */
namespace jalrovex.booked
{
	public class msBookedRequestAccessory
	{
		private string _id = "";
		private int _quantityRequested = -1;

		public msBookedRequestAccessory(msBookedAccessory accessory, int quantityRequested)
		{
			_id					= accessory.ID;
			_quantityRequested	= quantityRequested;
		}

		public override string ToString ()
		{
			return "{" +"\"accessoryId\":" + _id + ",\"quantityRequested\":" + _quantityRequested + "}";
		}
	}
}
