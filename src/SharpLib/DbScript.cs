/*
 * Plain data holders for database migration. A migration item carries its base and server version
 * strings, a time stamp, and an ordered list of named SQL scripts. Both types override ToString so
 * lists can display them.
 */
using System;
using System.Collections.Generic;

namespace SharpLib
{
    public class DbScriptItem
    {
        public string Desc;
        public string SqlText;
        public override string ToString()
        {
            return Desc;
        }
    }
    public class DbMigrationItem
    {
        public int Index;
        public string BaseVersion;
        public string ServerVersion;
        public DateTime Stamp;
        public List<DbScriptItem> Scripts;

        public DbMigrationItem()
        {
            BaseVersion = "";
            ServerVersion = "";
            Stamp = DateTime.Now;
            Scripts = new List<DbScriptItem>();
        }
        public override string ToString()
        {
            return string.Format("{0} - {1}", BaseVersion, ServerVersion);
        }
    }
}
