using System.Collections.Generic;
using Mono.Upnp;

public static class Extensions
{
    /// <summary>
    /// merges two lists in one
    /// </summary>
    /// <param name="t1">First List</param>
    /// <param name="t2">Second List</param>
    /// <returns>Merged List</returns>
    public static List<Device> MergeLists(this List<Device> t1, List<Device> t2)
    {
        List<Device> l = new List<Device>();
        l.AddRange(t1);
        l.AddRange(t2);
        return l;
    }
}
