/*
 * Declares an empty resource group type with only a parameterless constructor.
 */
namespace jalrovex.booked
{
    public class msBookedResourceGroup
    {
        public msBookedResourceGroup()
        {
        }
    }
}
