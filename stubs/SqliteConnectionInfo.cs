// Stand-in for the outside data-access assembly Sage.Data.AOF: a SQLite provider over Mono.Data.Sqlite.
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Sage.Data.AOF
{
    /// <summary>
    /// A SQLite database file; a map names it as "Sage.Data.AOF.SqliteConnectionInfo, Sage.Data.AOF".
    /// </summary>
    public class SqliteConnectionInfo : IConnectionInfo, ISupportUpdateNotification
    {
        /// <summary>
        /// Opens a SQLite file through Mono.Data.Sqlite and gives adapters with a command builder
        /// attached, passing each adapter's RowUpdated events on to this object's subscribers.
        /// </summary>
        private string _databaseName;

        public SqliteConnectionInfo(string databaseName)
        {
            this._databaseName = databaseName;
        }

        public event RowUpdatedHandler RowUpdated;

        public DbConnection CreateConnection()
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = this._databaseName;
            return new SqliteConnection(builder.ConnectionString);
        }

        public DbDataAdapter CreateDataAdapter(DbCommand selectCommand)
        {
            SqliteDataAdapter adapter = new SqliteDataAdapter((SqliteCommand)selectCommand);
            new SqliteCommandBuilder(adapter);
            adapter.RowUpdated += delegate(object sender, RowUpdatedEventArgs e)
            {
                RowUpdatedHandler handler = this.RowUpdated;
                if (handler != null)
                    handler(this, e);
            };
            return adapter;
        }
    }
}
