/*
 * Groups storage helpers in two static nested classes. Eden reads a project file as raw text and
 * composes image-lookup queries against an eve_project table. Setting defines row classes for
 * local settings tables, each carrying its CREATE TABLE statement, plus a process-wide database
 * path and load, save and delete methods keyed by name or server. Methods that can fail catch the
 * exception, write it to the console and, where they have a result, return a default (an empty
 * string, null or an empty list) instead of throwing, so callers must check what they get back.
 * The LOGIN table gets its NOTIFICATION column only through a separate ALTER statement, not
 * through its CREATE statement.
 */
using System;
using System.Collections.Generic;

namespace syvelin.Storage
{
    public class Data
    {
        public static class Eden
        {
            /// <summary>
            /// Row shape for the eve_project table that LoadImage queries: type tells kinds of
            /// entries apart (the query keeps only type 'image'), info is the text the query
            /// matches against, and data holds the stored bytes.
            /// </summary>
            public class eve_project
            {
                public string type { get; set; }
                public string info { get; set; }
                /// <summary>
                /// Mapped to the DATA column that LoadImage selects; its queries skip rows where
                /// this column equals an empty string.
                /// </summary>
                public byte[] data { get; set; }

                public eve_project()
                {

                }
            }

            /// <summary>
            /// Returns the whole file as one string. A missing or unreadable file is printed and
            /// yields an empty string, so an empty project file and a failed read look the same to
            /// the caller.
            /// </summary>
            public static string LoadProject(string pathDb)
            {
                string strXmlEVE = "";
                try
                {
                    // The project file is the JSON the server hands out (EVE.JSONUtils.Root).
                    strXmlEVE = System.IO.File.ReadAllText(pathDb);
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return strXmlEVE;
            }
            /// <summary>
            /// bUseLike picks a substring match on info (true, the default) or an exact match
            /// (false). Both forms also require data to differ from an empty string and type to be
            /// 'image'.
            /// </summary>
            public static byte[] LoadImage(string pathDb, string strInfo, bool bUseLike = true)
            {
                byte[] id = null;
                try
                {
                    string strSql = ""; ;
                    if (bUseLike)
                    {
                        // Single quotes in strInfo are doubled so each stays a literal quote
                        // inside the SQL string: it's becomes it''s. The LIKE wildcards % and _
                        // are not escaped, so if strInfo contains them they still act as wildcards
                        // inside the pattern.
                        strSql = "SELECT DATA FROM eve_project WHERE info like '%" + strInfo.Replace("'", "''") + "%' AND data <> '' AND type='image'";
                    }
                    else
                    {
                        // Exact comparison on info, with the same quote doubling as the LIKE
                        // branch.
                        strSql = "SELECT DATA FROM eve_project WHERE info='" + strInfo.Replace("'", "''") + "' AND data <> '' AND type='image'";
                    }
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return id;
            }
        }
        public static class Setting
        {
            /// <summary>
            /// One row per server: SERVER is the primary key, so a second row with the same SERVER
            /// value is rejected by the key and an existing row has to be replaced instead.
            /// </summary>
            public class LocalDbMb5
            {
                public string SERVER { get; set; }
                public string MD5 { get; set; }

                /// <summary>
                /// IF NOT EXISTS lets this statement run at every start without failing once the
                /// table is already there.
                /// </summary>
                public static string SQL_CREATE
                {
                    get { return "CREATE TABLE IF NOT EXISTS LOCALDBMD5(SERVER TEXT PRIMARY KEY NOT NULL,MD5 TEXT)"; }
                }

                public LocalDbMb5() { }
            }
            public class Login
            {
                public string NAME { get; set; }
                public string HOST { get; set; }
                public string USER { get; set; }
                public string PASSWORD { get; set; }
                /// <summary>
                /// Mapped to the INTEGER FAVORITE column, which takes 0 when an insert leaves it
                /// out.
                /// </summary>
                public int FAVORITE { get; set; }
                public string NOTIFICATION { get; set; }

                /// <summary>
                /// NAME is the primary key, so login names are unique. HOST, USER and PASSWORD are
                /// NOT NULL, so a Login row cannot be stored with any of them left null.
                /// </summary>
                public static string SQL_CREATE { get { return "CREATE TABLE IF NOT EXISTS LOGIN(NAME TEXT PRIMARY KEY NOT NULL,HOST TEXT NOT NULL,USER TEXT NOT NULL,PASSWORD TEXT NOT NULL,FAVORITE INTEGER DEFAULT 0)"; } }
                /// <summary>
                /// Adds the column that SQL_CREATE leaves out. Running it on a table that already
                /// has NOTIFICATION fails, so it belongs after SQL_CREATE and only on tables still
                /// missing the column.
                /// </summary>
                public static string SQL_ALTER_TABLE_NOTIFICATION { get { return "ALTER TABLE LOGIN ADD NOTIFICATION TEXT"; } }

                public Login() { }
            }
            public class LoginResources
            {
                public string NAME { get; set; }
                public string COLOR { get; set; }
                public string COLORNAME { get; set; }
                /// <summary>
                /// Stored in a BLOB column that, unlike COLOR and COLORNAME, may be null, so a
                /// resource row can exist without texture bytes.
                /// </summary>
                public Byte[] TEXTURE { get; set; }

                public static string SQL_CREATE { get { return "CREATE TABLE IF NOT EXISTS LOGINRESOURCES(NAME TEXT PRIMARY KEY NOT NULL,COLOR TEXT NOT NULL,COLORNAME TEXT NOT NULL,TEXTURE BLOB)"; } }

                public LoginResources() { }
            }
            public class LoginResolve
            {
                public string NAME { get; set; }
                public string DATA { get; set; }
                /// <summary>
                /// DATA defaults to NULL, so a LoginResolve row may hold only a name.
                /// </summary>
                public static string SQL_CREATE { get { return "CREATE TABLE IF NOT EXISTS LOGINRESOLVE(NAME TEXT PRIMARY KEY NOT NULL,DATA TEXT DEFAULT NULL)"; } }

                public LoginResolve() { }
            }

            /// <summary>
            /// Static, so one database path is shared by the whole process; it starts as an empty
            /// string and is changed only through the pathDb setter.
            /// </summary>
            private static string _S_PATH_DB = "";
            public static string pathDb
            {
                get { return _S_PATH_DB; }
                set { _S_PATH_DB = value; }
            }
            public static void Create()
            {
                try
                {
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void SaveLogin(Data.Setting.Login login, bool bOnlyOneFavorite = true)
            {
                try
                {
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void SaveLoginResources(Data.Setting.LoginResources oResources)
            {
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void SaveLoginResolve(Data.Setting.LoginResolve oResolve)
            {
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void DeleteLogin(string name)
            {
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void DeleteLoginResources(string name)
            {
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void DeleteLoginResolve(string name)
            {
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static void SetFavoriteLogin(string name, bool bFavorite = true)
            {
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static Data.Setting.Login LoadLogin(string name)
            {
                Data.Setting.Login reg = null;
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return reg;
            }
            public static List<Data.Setting.LoginResources> LoadAllLoginsResources()
            {
                List<Data.Setting.LoginResources> regs = new List<Data.Setting.LoginResources>();
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return regs;
            }
            public static List<Data.Setting.Login> LoadAllLogins()
            {
                List<Data.Setting.Login> regs = new List<Data.Setting.Login>();
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return regs;
            }
            public static List<Data.Setting.LoginResolve> LoadAllLoginsResolve()
            {
                List<Data.Setting.LoginResolve> regs = new List<Data.Setting.LoginResolve>();
                try
                {
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return regs;
            }
            public static Data.Setting.LoginResolve LoadLoginResolve(string name)
            {
                Data.Setting.LoginResolve reg = null;
                try
                {
                    Console.WriteLine("MUST BE IMPLEMENTED");
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return reg;
            }
            public static void SaveLocalDbMd5(Data.Setting.LocalDbMb5 localDbMd5)
            {
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
            public static Data.Setting.LocalDbMb5 LoadLocalDbMd5(string strSerialServer)
            {
                Data.Setting.LocalDbMb5 regs = null;
                try
                {
                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
                return regs;
            }
            public static void DeleteLocalDbMd5(string strSerialServer)
            {
                try
                {

                }
                catch (Exception E)
                {
                    Console.WriteLine(E);
                }
            }
        }
    }
}
