namespace Calveno.Sql
{
    public class SQLiteAttribute
    {
        /// <summary>
        /// The database the records are kept in. The table's name comes from sqlite-net's own
        /// [Table], since sqlite-net reads a name from no other attribute type.
        /// </summary>
        [System.AttributeUsage(System.AttributeTargets.Class)]
        public class TableAttribute : System.Attribute
        {
            public string DBName { get; set; }

            public TableAttribute(string dbName = null)
            {
                DBName = dbName;
            }
        }
    }
}
