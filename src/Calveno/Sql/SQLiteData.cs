/*
 * Registers named SQLite connections stored under the app's persistent data path, with one marked
 * as the default. Data objects save or delete themselves through the connection chosen by their
 * TableAttribute. AddSQLite must register a database before GetSQLite or any Save or Delete that
 * uses it. Dispose closes every connection and clears the registry.
 */
using System.Linq;
using XLua;


namespace Calveno.Sql
{
    public class SQLiteData<T>
    {
        /// <summary>
        /// Looks up the TableAttribute on the runtime type, including inherited ones, to choose the
        /// database; with no attribute, dbname stays null and GetSQLite falls back to the default
        /// database. InsertOrReplace makes saving an object twice overwrite the stored row.
        /// </summary>
        public void Save()
        {
            var _type = this.GetType();
            string dbname = null;
            var tableAttribute = _type.GetCustomAttributes(typeof(SQLiteAttribute.TableAttribute), true).FirstOrDefault() as SQLiteAttribute.TableAttribute;
            if (tableAttribute != null)
            {
                dbname = tableAttribute.DBName;
            }
            var dbTool = SQLite.GetSQLite(dbname);
            dbTool.InsertOrReplace(this);
        }

        /// <summary>
        /// Picks the database the same way as Save, then removes this object's row from it.
        /// </summary>
        public void Delete()
        {
            var _type = this.GetType();
            string dbname = null;
            var tableAttribute = _type.GetCustomAttributes(typeof(SQLiteAttribute.TableAttribute), true).FirstOrDefault() as SQLiteAttribute.TableAttribute;
            if (tableAttribute != null)
            {
                dbname = tableAttribute.DBName;
            }
            var dbTool = SQLite.GetSQLite(dbname);
            dbTool.Delete(this);
        }
    }
    
    
    
    
    
    [XLua.Hotfix(XLua.HotfixFlag.Stateless)]
    [XLua.LuaCallCSharp(XLua.GenFlag.No)]
    public class SQLite : Singleton<SQLite>
    {
        private static System.Collections.Generic.Dictionary<string, SQLiteConnection> _dbs = new System.Collections.Generic.Dictionary<string, SQLiteConnection>();
        private static string DefaultDB = null;

        public static bool AddSQLite(string dbname)
        {
            return AddSQLite(dbname, null, false);
        }
        public static bool AddSQLite(string dbname, string password)
        {
            return AddSQLite(dbname, password, false);
        }
        public static bool AddSQLite(string dbname, bool isDefault)
        {
            return AddSQLite(dbname, null, isDefault);
        }
        /// <summary>
        /// A name that is already registered returns true at once, without reopening the database,
        /// applying the password or changing the default. The first database added becomes the
        /// default; a later one replaces it only when isDefault is true. If the connection throws,
        /// the stack trace is logged, false is returned and no state changes.
        /// </summary>
        public static bool AddSQLite(string dbname, string password, bool isDefault)
        {
            if (_dbs.ContainsKey(dbname))
            {
                return true;
            }
            try
            {
                var db = new SQLiteConnection(UnityEngine.Application.persistentDataPath + "/" + dbname + ".db", password, false);
                if (DefaultDB == null || isDefault)
                {
                    DefaultDB = dbname;
                }
                _dbs[dbname] = db;
                return true;
            }
            catch (System.Exception e)
            {
                ZLog.Error(e.StackTrace);
            }
            return false;
        }
        
        /// <summary>
        /// Throws if the name was never registered. A null name with no default also fails, so a
        /// database must be added first.
        /// </summary>
        public static SQLiteConnection GetSQLite(string dbname = null)
        {
            if (dbname == null)
            {
                dbname = DefaultDB;
            }
            return _dbs[dbname];

        }

        /// <summary>
        /// Resets the default so the next AddSQLite after disposal becomes the default again.
        /// </summary>
        public override void Dispose()
        {
            DefaultDB = null;
            if (_dbs != null)
            {
                foreach (var data in _dbs)
                {
                    if (data.Value != null)
                    {
                        data.Value.Close();
                    }
                }
                // The dictionary is kept empty, so a later AddSQLite opens the database again.
                _dbs.Clear();
            }
        }

    }
 
}
