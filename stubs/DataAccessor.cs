// Stand-in for the outside data-access assembly Sage.Data.AOF, written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Sage.Data.AOF
{
    /// <summary>
    /// Reads and writes one database; each call uses its own connection, unless the accessor
    /// belongs to a transaction, whose connection stays open until it is committed or rolled back.
    /// </summary>
    public class DataAccessor
    {
        private static Dictionary<int, DbTransaction> _openTransactions = new Dictionary<int, DbTransaction>();
        private static int _lastTransaction;

        private IConnectionInfo _provider;
        private int _transaction;

        public DataAccessor(IConnectionInfo info)
        {
            this._provider = info;
        }

        /// <summary>
        /// An accessor that joins the transaction that BeginTransaction returned.
        /// </summary>
        public DataAccessor(IConnectionInfo info, int transaction)
        {
            this._provider = info;
            this._transaction = transaction;
        }

        public IConnectionInfo Provider
        {
            get { return this._provider; }
        }

        /// <summary>
        /// Begins a transaction that this accessor and later accessors given its handle use.
        /// </summary>
        /// <param name="isolationLevel">An IsolationLevel, or -1 for the provider's default.</param>
        /// <returns>The handle of the transaction.</returns>
        public int BeginTransaction(int isolationLevel)
        {
            DbConnection connection = this._provider.CreateConnection();
            connection.Open();
            DbTransaction transaction = isolationLevel == -1 ? connection.BeginTransaction() : connection.BeginTransaction((IsolationLevel)isolationLevel);
            this._transaction = ++_lastTransaction;
            _openTransactions.Add(this._transaction, transaction);
            return this._transaction;
        }

        public void CommitTransaction()
        {
            EndTransaction(true);
        }

        public void RollbackTransaction()
        {
            EndTransaction(false);
        }

        public DataTable GetDataTable(string query)
        {
            DataTable table = new DataTable();
            Run(query, delegate(DbCommand command) { this._provider.CreateDataAdapter(command).Fill(table); });
            return table;
        }

        /// <summary>
        /// Writes the table's added, changed and deleted rows to the table that selectQuery reads.
        /// </summary>
        public void UpdateFromDataTable(string selectQuery, DataTable table)
        {
            Run(selectQuery, delegate(DbCommand command) { this._provider.CreateDataAdapter(command).Update(table); });
        }

        public void ExecuteNonQueryCommand(string command)
        {
            Run(command, delegate(DbCommand dbCommand) { dbCommand.ExecuteNonQuery(); });
        }

        private DbTransaction Transaction
        {
            get
            {
                if (this._transaction == 0)
                    return null;
                DbTransaction transaction;
                if (!_openTransactions.TryGetValue(this._transaction, out transaction))
                    throw new InvalidOperationException("The transaction has ended.");
                return transaction;
            }
        }

        private void EndTransaction(bool commit)
        {
            DbTransaction transaction = this.Transaction;
            if (transaction == null)
                throw new InvalidOperationException("The accessor has no transaction.");
            _openTransactions.Remove(this._transaction);
            DbConnection connection = transaction.Connection;
            try
            {
                if (commit)
                    transaction.Commit();
                else
                    transaction.Rollback();
            }
            finally
            {
                connection.Dispose();
            }
        }

        private void Run(string text, Action<DbCommand> action)
        {
            DbTransaction transaction = this.Transaction;
            DbConnection connection = transaction == null ? this._provider.CreateConnection() : transaction.Connection;
            try
            {
                if (transaction == null)
                    connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = text;
                    command.Transaction = transaction;
                    action(command);
                }
            }
            finally
            {
                if (transaction == null)
                    connection.Dispose();
            }
        }
    }
}
