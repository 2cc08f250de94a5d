namespace Calveno.Sql
{
    public class SQLiteAttribute
    {
        /// <summary>sqlite-net's table attribute, with the database the records are kept in.</summary>
        [System.AttributeUsage(System.AttributeTargets.Class)]
        public class TableAttribute : global::SQLite.TableAttribute
        {
            public string DBName { get; set; }

            public TableAttribute(string name, string dbName = null) : base(name)
            {
                DBName = dbName;
            }
        }
    }
}
