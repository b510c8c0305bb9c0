/*
 * Declares an empty internal class whose only constructor does nothing.
 */
using syvelin.Eden;
using GarvoTix;

namespace Logic.Components.EVE
{
    class EVEDebug
    {
        public EVEDebug()
        {
        }
    }
}
