// Stands in for the SQLite4Unity3d plug-in: a thin namespace over the served sqlite-net-pcl package (namespace SQLite).
// The mapping attributes (Table, PrimaryKey, AutoIncrement) are sqlite-net's own, aliased in src/EverClicker.csproj,
// because sqlite-net finds a primary key only by its own attribute type.
namespace SQLite4Unity3d
{
	[System.Flags]
	public enum SQLiteOpenFlags
	{
		ReadWrite = SQLite.SQLiteOpenFlags.ReadWrite,
		Create = SQLite.SQLiteOpenFlags.Create
	}

	public class SQLiteConnection : SQLite.SQLiteConnection
	{
		public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = true)
			: base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks)
		{
		}
	}
}
