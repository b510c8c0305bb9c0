/*
 * Exposes four shared, insertion-ordered, non-generic lookup tables as static readonly fields.
 */
using System.Collections.Specialized;

public static partial class EiscpCommands
{
    /// <summary>
    /// Readonly fixes only the reference; entries can still be added or removed.
    /// </summary>
    public static readonly OrderedDictionary Commands;

    public static readonly OrderedDictionary ZoneMappings;

    public static readonly OrderedDictionary CommandMappings;

    public static readonly OrderedDictionary ValueMappings;
}
