using System;
using System.Linq.Expressions;

namespace SQLite
{
    /// <summary>
    /// The values follow SQLite's sqlite3_open_v2 flag bits and may be OR-ed together. The
    /// Protection values share bits and are not independent flags.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1, ReadWrite = 2, Create = 4,
        NoMutex = 0x8000, FullMutex = 0x10000,
        SharedCache = 0x20000, PrivateCache = 0x40000,
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }


    /// <summary>
    /// The values combine bitwise. AllImplicit equals ImplicitPK | ImplicitIndex.
    /// </summary>
    [Flags]
    public enum CreateFlags
    {
        None = 0,
        ImplicitPK = 1, // create a primary key for field called 'Id' (Orm.ImplicitPkName)
        ImplicitIndex = 2, // create an index for fields ending in 'Id' (Orm.ImplicitIndexSuffix)
        AllImplicit = 3, // do both above

        AutoIncPK = 4, // force PK field to be auto inc
        FullTextSearch3 = 0x100, // create virtual table using FTS3
        FullTextSearch4 = 0x200  // create virtual table using FTS4
    }

    /// <summary>
    /// Migrated means the table already existed and was altered to match.
    /// </summary>
    public enum CreateTableResult
    {
        Created,
        Migrated,
    }

    public enum NotifyTableChangedAction
    {
        Insert,
        Update,
        Delete,
    }
}
