/*
 * ID types with fixed codes; UNKNOWN is -1, so the default value is X1.
 */
namespace jalrovex.Cloud.API.Client
{
    public enum EJalrovexIDType
    {
        X1 = 0, X5 = 1, EVE_VIRTUAL_MACHINE = 2, EVE_RASPBERRY = 3, EVE_CUSTOM = 4, ACCESS_CONTROL = 5, UNKNOWN = -1
    }
}
