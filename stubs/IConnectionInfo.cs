// Stand-in for the outside data-access assembly Sage.Data.AOF, written from its callers in src/.
using System.Data.Common;

namespace Sage.Data.AOF
{
    /// <summary>
    /// A database that a DataAccessor reads and writes through the provider's own classes.
    /// </summary>
    public interface IConnectionInfo
    {
        DbConnection CreateConnection();

        /// <summary>
        /// An adapter over the select command, with a command builder for the rows it writes back.
        /// </summary>
        DbDataAdapter CreateDataAdapter(DbCommand selectCommand);
    }

    public delegate void RowUpdatedHandler(object sender, RowUpdatedEventArgs e);

    /// <summary>
    /// A provider that tells of each row that DataAccessor.UpdateFromDataTable writes.
    /// </summary>
    public interface ISupportUpdateNotification
    {
        event RowUpdatedHandler RowUpdated;
    }
}
