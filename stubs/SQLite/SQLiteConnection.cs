// Replacement of the Unity SQLite plugin's SQLiteConnection(path, password, storeDateTimeAsTicks),
// over sqlite-net-pcl; the password is passed as the connection's key.
public class SQLiteConnection : SQLite.SQLiteConnection
{
    public SQLiteConnection(string databasePath, string password, bool storeDateTimeAsTicks = true)
        : base(new SQLite.SQLiteConnectionString(databasePath, SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.FullMutex, storeDateTimeAsTicks, string.IsNullOrEmpty(password) ? null : password))
    {
    }
}
