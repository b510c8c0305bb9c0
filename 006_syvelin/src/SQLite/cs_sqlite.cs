using System;
using System.Linq.Expressions;


namespace SQLite
{
    /// <summary>
    /// Values are passed as they stand to the SQLite open call, so they must match its native flag
    /// values.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4, 
        NoMutex = 0x8000, FullMutex = 0x10000, 
        SharedCache = 0x20000, PrivateCache = 0x40000,
        /// <summary>
        /// The Protection values are not independent bits: UntilFirstUserAuthentication
        /// (0x00300000) is Complete | CompleteUnlessOpen.
        /// </summary>
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }

    /// <summary>
    /// Options for how to create or migrate a table.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0, // 0 (default) means don't implicitly create indices nor mark columns as primary keys
        ImplicitPK = 1, // create a primary key for field called 'Id'
        ImplicitIndex = 2, // create an index for fields ending in 'Id'
        /// <summary>
        /// Equals ImplicitPK | ImplicitIndex (1 | 2).
        /// </summary>
        AllImplicit = 3, // do both above

        /// <summary>
        /// Separate bit, combined with the others as needed.
        /// </summary>
        AutoIncPK = 4 // force PK field to be auto inc
    }
}
