using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.RegularExpressions;

using Sage.Data.AOF;
using Sage.Logging;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// Handles the execution of migration in general - does not make decisions at all, just executes based on a given mapping.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    sealed class MigrationExecutionEngine : ITransformInformation
    {

        /// <summary>
        /// Progress sink for the current run; set on each Execute call, and never null while
        /// Execute runs because a null progress returns at once.
        /// </summary>
        private IProgress _progress;
        /// <summary>
        /// May be null, so every statistics update checks it first.
        /// </summary>
        private IStatistics _statistics;
        private Dictionary<string, ITransformer> _transformers;
        private Dictionary<string, IConnectionInfo> _connections;
        private Collection<Target> _targets;
        /// <summary>
        /// Source tables keyed by connection id followed by query text, so targets that share a
        /// source query read it only once per Execute.
        /// </summary>
        private Dictionary<string, DataTable> _sourceCache;
        // The targetCache is a collection of targettables that we are inserting into - have to remember them until the end
        // so we can validate them against any existing records. 
        private Dictionary<string, DataTable> _targetCache = new Dictionary<string,DataTable>();
        // Of the target caches we need to apply to each table a RowChecker - need to cache this once so we don't need to look for the rowcheckers dynamically during our processing.
        private Dictionary<Target, IRowChecker> _rowCheckerCache = new Dictionary<Target, IRowChecker>();
        // Keep track of the count of changes we make to each target table - this way we can do a nice counter acting on the commit since we perform it all at once.
        private Dictionary<string, int> _targetTableChangeCount = new Dictionary<string, int>();
        /// <summary>
        /// Connection id to transaction handle; a connection present here gets its accessors bound
        /// to that transaction by GetAccessor.
        /// </summary>
        private Dictionary<string, int> _transactions;
        private string _mapFileLocation;
        private Targets _map;
        /// <summary>
        /// The current source row, target row, target and field are kept as fields so transformers
        /// and row checkers can read them through ITransformInformation while a row is being
        /// mapped.
        /// </summary>
        private DataRow _currentSourceRow;
        private DataRow _currentTargetRow;
        private Target _currentTarget;
        private TargetField _currentTargetField;
        private Sage.AOF.WorkingSet _runtimeparameters;
        
        
        /// <summary>
        /// Creates a default MigrationExecutionEngine.
        /// </summary>

        public MigrationExecutionEngine()
        {
            this._transformers = new Dictionary<string, ITransformer>();
            this._connections = new Dictionary<string, IConnectionInfo>();
            this._targets = new Collection<Target>();
            this._sourceCache = new Dictionary<string, DataTable>();
            this._transactions = new Dictionary<string, int>();
        }

        #region Sage.Business.Transportation.ITransformInformation implementation

        public  Dictionary<string, ITransformer> Transformers
        {
            get { return _transformers; }
        }

        public  Dictionary<string, IConnectionInfo> Connections
        {
            get { return _connections; }
        }

        public Collection<Target> Targets
        {
            get { return _targets; }
        }

        public Targets Map
        {
            get { return this._map; }
            set { this._map = value; }
        }

        public string MapFileName
        {
            get { return this._mapFileLocation; }
            set { this._mapFileLocation = value; }
        }

        public Sage.AOF.WorkingSet RunTimeParameters
        {
            get { return this._runtimeparameters; }
            set { this._runtimeparameters = value; }
        }
        #endregion Sage.Business.Transportation.ITransformInformation
        

        // the execute is the main logic to perform the migration.

        /// <summary>
        /// Perform the execution of the migration, visually displaying the progress to the supplied progress and statistics objects.
        /// </summary>
        /// <param name="progress">IProgress object supplying the progress object for what is being processed.</param>
        /// <param name="statistics">IStatistics object supplying the statistics of what we are performing - may be null</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void Execute(IProgress progress, IStatistics statistics)
        {
            // With no progress sink the run does nothing at all: no transactions are opened and
            // nothing is written.
            if (progress == null)
                return;

            this._progress = progress;
            this._statistics = statistics;
            this._progress.Max = 100;
            // Cleared so a second Execute starts fresh transactions, reads its tables anew and
            // counts its own changes, instead of reusing handles that were already committed or
            // rolled back and tables from the run before.
            _transactions.Clear();
            _sourceCache.Clear();
            _targetCache.Clear();
            _targetTableChangeCount.Clear();
            
            try
            {

                // Every target connection gets its transaction before any data is read or written,
                // so later GetAccessor calls on that connection all join the same transaction.
                foreach (Target target in _targets)
                    // if the connection txt (connectionid) + transaction number (when used) pairing hasn't been seen yet create a new transaction for the connection that we can then use when we create the accessor.
                {
                    // Targets that share a TargetDatabase share one transaction, so each
                    // connection begins only one.
                    if(!_transactions.ContainsKey(target.TargetDatabase))
                    {
                        DataAccessor accessor = GetAccessor(target.TargetDatabase);
                        // using -1 for isolation level - this is important as it lets the underlying transaction be defined by the database/provider to make the best use of whatever level we are dealing with.
                        int transaction = accessor.BeginTransaction(-1);
                        _transactions.Add(target.TargetDatabase, transaction);
                    }                   
                }

                // Targets run in collection order, so a later target's transformers or row checker
                // can see an earlier target's rows through GetTargetTable.
                foreach (Target target in _targets)
                    if (ValidTarget(target))
                    {
                        _currentTarget = target;
                        _progress.Status = string.Format(CultureInfo.CurrentCulture, Strings.ExecutingTarget, target.Table);

                        // Source connections that are not also targets have no transaction, so
                        // their reads go through a plain accessor.
                        DataTable source = GetSource(target.SourceDatabase, target.Query);
                        DataTable dest = GetTarget(target.TargetDatabase, target.Table);

                        RunFieldMap(source, dest, target.FieldCollection);

                        // The table is sent to the database here, but it only becomes permanent
                        // when the shared transaction commits below.
                        CommitToDatabase(dest, target.TargetDatabase, target.Table);
                        // Throws if two valid targets name the same table; the exception then
                        // rolls the whole migration back.
                        _targetCache.Add(target.Table, dest);
                    }

                // commit all changes now in one hit
                foreach (string connectionId in _transactions.Keys)
                {
                    // If one commit fails, connections committed before it stay committed; the
                    // catch block then tries to roll back every connection.
                    DataAccessor accessor = GetAccessor(connectionId);
                    accessor.CommitTransaction();
                    LogSuccessfulCommit(connectionId);
                }
            }
            catch (Exception e)
            {
                this._progress.Status = Strings.FailedToMigrateRollingBack;
                // Each rollback has its own try so one failed rollback doesn't keep the other
                // connections from being rolled back.
                foreach (string connectionId in _transactions.Keys)
                {
                    try
                    {
                        DataAccessor accessor = GetAccessor(connectionId);
                        accessor.RollbackTransaction();
                    }
                    catch (Exception rollbackException)
                    {
                        // can't do much if a rollback fails other than alert the user.
                        LogFailedRollback(connectionId, rollbackException);
                    }
                }

                LogFailedMigration(e); 
                // Rethrown after logging so the caller still sees the original failure.
                throw;
            }
        }

        private Dictionary<string, DataTable> SourceCache
        {
            get { return this._sourceCache; }
        }

        /// <summary>
        /// Gets a data accessor for a connectionid, using its transaction when one has been started.
        /// </summary>
        /// <param name="databaseId">The id of the database connection.</param>
        private DataAccessor GetAccessor(string databaseId)
        {
            // Each call builds a new accessor; the shared state is only the transaction handle
            // kept in _transactions.
            if(_transactions.ContainsKey(databaseId))
            {
                
                return new DataAccessor(_connections[databaseId], _transactions[databaseId]);
            }
            else
            {
                return new DataAccessor(_connections[databaseId]);
            }
        }


        /// <summary>
        /// Loads up targetfields from a connectionid using a underlying datatable.
        /// </summary>
        /// <param name="databaseid">The id of the database connection.</param>
        /// <param name="table">The table name that we wish to load up with all records.</param>
        private DataTable GetTarget(string databaseid, string table)
        {
            DataAccessor accessor = GetAccessor(databaseid);
            return accessor.GetDataTable( string.Format(CultureInfo.CurrentCulture, Strings.SelectStarFromTable, table));
        }


        /// <summary>
        /// Loads up source fields from a connectionid using a underlying datatable.
        /// </summary>
        /// <param name="databaseid">The id of the database connection.</param>
        /// <param name="query">The query that we wish to load the records with.</param>
        [SuppressMessage("Microsoft.Performance", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Collections.Generic.Dictionary`2<System.String,System.Data.DataTable>.Add(System.String,System.Data.DataTable)")]
        private DataTable GetSource(string databaseid, string query)
        {
            // Plain concatenation, so id "A" with query "1SELECT..." and id "A1" with query
            // "SELECT..." produce the same key.
            string resolvedQuery = string.Format(CultureInfo.CurrentCulture, @"{0}{1}", databaseid, query);

            if (!SourceCache.ContainsKey(resolvedQuery))
            {
                DataAccessor accessor = GetAccessor(databaseid);
                SourceCache.Add(resolvedQuery, accessor.GetDataTable(query));
            }
            return SourceCache[resolvedQuery];
        }


        /// <summary>
        /// Because we can only really map a bit of xml to another table we check the validity of the target there.
        /// </summary>
        /// <param name="t">THe Target that we are going to check for validity to migrate.</param>
        /// <returns>True if the target is valid, false otherwise.</returns>
        private static bool ValidTarget(Target t)
        {
            // Targets without a query or a table are skipped quietly, with no status message and
            // no statistics.
            return !string.IsNullOrEmpty(t.Query) && !string.IsNullOrEmpty(t.Table);
        }


        /// <summary>
        /// Perform all the mapping copying for sourceFields to targetFields based on their mapping definitions in FieldMap.
        /// </summary>
        /// <param name="source">The source datatable containing all the rows.</param>
        /// <param name="target">The target datatable containing the existing rows as these will be overwritten if the keys are the same.</param>
        /// <param name="fieldCollection">THe Field Mapping information that will do the map..</param>
        private void RunFieldMap(DataTable source, DataTable target, Collection<TargetField> fieldCollection)
        {
            // The progress bar is reset to this target's row count for each target, so it counts
            // per table rather than for the whole run.
            this._progress.Max = source.Rows.Count;
            int rowProcessingCount = 0;
            foreach (DataRow fromRow in source.Rows)
            {
                _progress.Current = ++rowProcessingCount;

                // A TransformerException that is not handled at column level ends up here;
                // Record-level errors skip only this row, and any other level ends the whole
                // migration.
                try
                {
                    DataRow toRow = target.NewRow();

                    _currentTargetRow = toRow;
                    _currentSourceRow = fromRow;

                    foreach (TargetField t in fieldCollection)
                    {
                        try
                        {
                            _currentTargetField = t;
                            // Unmapped fields keep the default value the new DataRow gives them.
                            if (t.Mapped)
                            {
                                // The transformer lookup is by name; names that were never
                                // registered fall through to a direct copy.
                                if (_transformers.ContainsKey(t.Transformer))
                                {
                                    toRow[t.Name] = _transformers[t.Transformer].Transform(t.TransformerParams, GetSourceFields(t.SourceCollection, fromRow));
                                }
                                else
                                {
                                    // no transformer so just copy
                                    toRow[t.Name] = GetSourceFields(t.SourceCollection, fromRow)[0];
                                }
                            }
                        }
                        catch (TransformerException transformerException)
                        {
                            // Column-level errors leave that one field at its default value and
                            // carry on with the rest of the row.
                            if (transformerException.RollBackOnError == TransformerExceptionRollback.Column)
                            {
                                _progress.Status = Strings.FailedToTransformField;
                                SkippedField();
                                LogSkippedField(transformerException, _currentTargetField.AtAGlance, _currentSourceRow);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        // Counted even when the field was skipped or not mapped, so processed
                        // fields include skipped ones.
                        ProcessedField();
                    }

                    // now try and see if there are any conflicts stopping us from committed the row (with the most up to date infomation)
                    CheckForConflictsAndAdd(toRow, target);
                }
                catch (TransformerException transformerException)
                {
                    if (transformerException.RollBackOnError == TransformerExceptionRollback.Record)
                    {

                        this._progress.Status = Strings.FailedToTransformRow;
                        SkippedRow();
                        LogSkippedRow(transformerException, _currentSourceRow);


                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Like a lookup a we need to check for the target record in the target table if the required fields are already there.
        /// If we find the record we can either overwrite it (update) or just skip the insert (ignore) - this is controlled by the conflictresolutionchoice value set in Migration.map.
        /// </summary>
        /// <param name="targetRow">A target row created from the tranformers which may confilct with an existing record in the target table that we need to be aware of.</param>
        /// <param name="targetTable">The target table which is the holder of all target records.</param>
        private void CheckForConflictsAndAdd(DataRow targetRow, DataTable targetTable)
        {
            // Rows are inserted unless a conflict check finds exactly one existing match.
            bool addInsertTheRow = true;
            if (_currentTarget.ConflictResolutionChoice != Target.ConflictResolution.None)
            {
                string queryTemplate = GetConflictQuery(targetRow, _currentTarget.ConflictQuery);
                // Only the text after the first WHERE is used as the DataTable.Select filter; the
                // select part of the template is thrown away.
                DataRow[] list = targetTable.Select(queryTemplate.Substring(queryTemplate.IndexOf("WHERE", 0, queryTemplate.Length, StringComparison.CurrentCultureIgnoreCase) + "WHERE".Length));

                // Rows added earlier in this run are in targetTable as well, so duplicates inside
                // the source also count as conflicts.
                if (list.Length > 0)
                {
                    // More than one match is fatal and rolls back the whole migration rather than
                    // just skipping the row.
                    if (list.Length > 1)
                        throw new DataException(Migration.UnableToResolveConflict);

                    // we have this record so overwrite the old one with the new one - update it - by leting the underlying datatable do the work.
                    if (_currentTarget.ConflictResolutionChoice == Target.ConflictResolution.Ignore)
                    {
                        addInsertTheRow = false;
                    }
                    else
                    {
                        addInsertTheRow = false;

                        // check for update to see if one required
                        foreach (DataColumn targetColumn in list[0].Table.Columns)
                        {
                            if (!list[0][targetColumn].Equals(targetRow[targetColumn]))
                                list[0][targetColumn] = targetRow[targetColumn];
                        }
                    }
                }
            }

            if (addInsertTheRow)
            {
                // calling getinstance will cache the instance for sure (or look for it in the cache)
                CheckRow(targetRow, targetTable, this);
                targetTable.Rows.Add(targetRow);
                // Only inserted rows are counted; updated and ignored conflicts don't add to the
                // change count used for commit progress.
                ProcessedRow(targetTable);
            }
        }

        /// <summary>
        /// This performs the RowChecker feature on a row and will check if there is one defined for the target we are currently working with. 
        /// </summary>
        /// <param name="row"></param>
        /// <param name="targetTable"></param>
        /// <param name="information"></param>
        private void CheckRow(DataRow row, DataTable targetTable, ITransformInformation information)
        {
            IRowChecker checker = null;
            // A null result from GetInstance is cached as well, so a checker type that can't be
            // made is only looked up once per target.
            if (!_rowCheckerCache.ContainsKey(_currentTarget) && !string.IsNullOrEmpty(_currentTarget.RowChecker))
            {
                checker = TransportationUtilities.GetInstance(_currentTarget.RowChecker, this.GetType()) as IRowChecker;
                _rowCheckerCache.Add(_currentTarget, checker);
            }
            else if (_rowCheckerCache.ContainsKey(_currentTarget))
            {
                checker = _rowCheckerCache[_currentTarget];
            }
            if (checker != null)
                checker.CheckRow(row, targetTable, information);
        }

        /// <summary>
        /// Take the conflict query and plug it into form a new querstring we can apply to a datatable from row (values) that we are copying over.
        /// </summary>
        /// <param name="targetRow">The row we are about to insert into the table.</param>
        /// <param name="conflictQueryTemplate">The template, the source temple from which we form the new query for the Select statement to apply to the target datatable.</param>
        /// <returns>A string that contains a filter string will match exactly similar rows.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Split(System.Char[])")]
        private static string GetConflictQuery(DataRow targetRow, string conflictQueryTemplate)
        {

            string sqlStatement = "";
            // The selectquery group is greedy, so the split happens at the last WHERE in the
            // template.
            Regex regularExpression = new Regex(@"(?i)(?'selectquery'.*)[ ]*WHERE[ ]*(?'whereclause'.*)");
            Match resultMatch = regularExpression.Match(conflictQueryTemplate);
            if (resultMatch.Success)
            {
                // preform a split on on which variable are defined, 
                // e.g.BEGINNBR = @BEGINNBR and CNAME = @CNAME
                // should give BEGINNBR, @BEGINNBR, CNAME, @CNAME

                List<string> newQuerySnippets = new List<string>();

                // Split on single spaces, so each predicate must be written with no spaces around
                // "=", e.g. "CNAME=@CNAME"; "CNAME = @CNAME" fails the two-part check.
                string[] whereClauseSplit = resultMatch.Groups["whereclause"].Value.Split(' ');
                foreach (string snippet in whereClauseSplit)
                {
                    // Only AND-joined predicates are accepted, because the filter is rebuilt by
                    // joining them with "and".
                    if (string.Compare(snippet, "OR", true, CultureInfo.CurrentCulture) == 0)
                        throw new ArgumentException(Migration.IllegalSyntaxForConflictQuery);

                    if (string.Compare(snippet, "AND", true, CultureInfo.CurrentCulture) != 0)
                    {
                        string[] variableDefinition = snippet.Split('=');
                        if (variableDefinition.Length != 2)
                            throw new ArgumentException(Migration.IllegalSyntaxForConflictQuery);

                        string fieldName = variableDefinition[0];
                        string value = variableDefinition[1];

                        // Single quotes in the value are doubled so it can sit inside quotes in
                        // the filter, e.g. O'Neil gives 'O''Neil' from '@CNAME'; only a
                        // placeholder that matches the field name is replaced.
                        value = value.Replace(string.Format(CultureInfo.CurrentCulture, @"@{0}", fieldName), targetRow[fieldName].ToString().Replace("'", "''"));
                        newQuerySnippets.Add(string.Format(CultureInfo.CurrentCulture, @"{0}={1}", fieldName, value));
                    }

                }

                sqlStatement = string.Format(CultureInfo.CurrentCulture,
                    @"{0} WHERE {1}", resultMatch.Groups["selectquery"].Value, string.Join(@" and ", newQuerySnippets.ToArray()));
            }
            else
            {
                throw new ArgumentException(Migration.MissingConflictQuery);
            }
            return sqlStatement;
        }

        /// <summary>
        /// Copies across the sourcefields from our fieldmap to the target fields to perform the migration.
        /// </summary>
        private object[] GetSourceFields(Collection<SourceField> sourceFields, DataRow sourceRow)
        {
            List<object> vals = new List<object>();
            foreach (SourceField f in sourceFields)
            {
                // Each source field can have its own transformer, applied before the field-level
                // transformer sees the values.
                if (Transformers.ContainsKey(f.Transformer))
                    vals.Add(
                        Transformers[f.Transformer].Transform(f.TransformerParams, sourceRow[f.Name]));
                else
                {
                    vals.Add(sourceRow[f.Name]);
                }
            }
            return vals.ToArray();
        }

        /// <summary>
        /// Migrate the updated (or inserted) table for a particular target.
        /// </summary>
        /// <param name="target">THe table to migrate back.</param>
        /// <param name="databaseId">The id of our target database.</param>
        /// <param name="table">The name of the table.</param>       
        private void CommitToDatabase(DataTable target, string databaseId, string table)
        {

            DataAccessor accessor = GetAccessor(databaseId);
            // operations like updating can take sometime so softlock the user.
            _progress.Status = string.Format(CultureInfo.CurrentCulture, Strings.ApplyingToTarget, table);
            _progress.Current = 0;
            // The progress maximum is the number of inserted rows counted by ProcessedRow, so
            // updated rows can push Current past Max.
            _progress.Max = GetChangeCount(target.TableName);

            // see if the provider has notifications enabled.

            ISupportUpdateNotification notification = accessor.Provider as ISupportUpdateNotification;

            string selectStarFromTable = string.Format(CultureInfo.CurrentCulture, Strings.SelectStarFromTable, table);
            // Providers without update notifications give no per-row progress while the table is
            // written.
            if (notification == null)
            {

                accessor.UpdateFromDataTable(selectStarFromTable, target);

            }
            else
            {
                RowUpdatedHandler handler = new RowUpdatedHandler(delegate(object sender, RowUpdatedEventArgs rowUpdatedEventArgs) { _progress.Current++; });
                try
                {

                    notification.RowUpdated += handler;

                    accessor.UpdateFromDataTable(selectStarFromTable, target);
                }
                finally
                {
                    // Removed in finally so the handler doesn't stay on a provider that may be
                    // used again.
                    notification.RowUpdated -= handler;
                }
            }

        }

        #region ITransformInformation Members interface implementation.

        public IConnectionInfo SourceConnection
        {
            // These members read the current target state, so they are only meaningful while
            // Execute is processing a target.
            get { return _connections[_currentTarget.SourceDatabase]; }
        }

        public IConnectionInfo CurrentTargetConnection
        {
            get { return _connections[_currentTarget.TargetDatabase]; }
        }

        public DataRow CurrentSourceRow
        {
            get { return _currentSourceRow; }
        }

        public DataRow CurrentTargetRow
        {
            get { return _currentTargetRow; }
        }

        public string TargetFieldName
        {
            get { return _currentTargetField.Name; }
        }

        public string SourceQuery
        {
            get { return _currentTarget.Query; }
        }

        public DataTable GetTargetTable(string table)
        {
            DataTable targetTable;
            // Only tables from targets that have already been processed are cached; other tables
            // are read fresh, outside the migration transaction.
            _targetCache.TryGetValue(table, out targetTable);
            if (targetTable == null)
            {
                DataAccessor accessor = new DataAccessor(CurrentTargetConnection);
                targetTable = accessor.GetDataTable(string.Format(CultureInfo.CurrentCulture, Strings.SelectStarFromTable, table));
            }
            return targetTable;
        }

        public string[] GetSourceFieldNames()
        {
            List<string> fieldNames = new List<string>();
            foreach (SourceField sf in this._currentTargetField.SourceCollection)
            {
                fieldNames.Add(sf.Name);
            }
            return fieldNames.ToArray();
        }

        #endregion ITransformInformation Members interface implementation.





        /// <summary>
        /// Values are put in single quotes with no escaping, so a value that contains a quote makes
        /// the logged node ambiguous.
        /// </summary>
        private string ToXml(DataRow row)
        {
            //<root>
            //    <row value1="a" value2="2" value3="2008" value4="0" />  
            //</root>

            List<string> attributes = new List<string>();
            foreach (DataColumn column in row.Table.Columns)
                attributes.Add(string.Format(@"{0}='{1}'", column.ColumnName, row[column].ToString()));

            return string.Format(CultureInfo.CurrentCulture, Strings.DataRowNode, string.Join(" ", attributes.ToArray()));
        }

        #region statistics


        private void SkippedRow()
        {
            if (_statistics != null)
                this._statistics.TotalSkippedTargetRows++;
        }

        private void SkippedField()
        {
            if (_statistics != null)
                this._statistics.TotalSkippedTargetFields++;
        }

        // update both the overall count as well as the count of the table we were processing (before we commited it) to save on processing time during the commit (so users get better feedback)

        private void ProcessedRow(DataTable table)
        {
            if (_statistics != null)
                this._statistics.TotalProcessedTargetRows++;
            if (_targetTableChangeCount.ContainsKey(table.TableName))
            {
                
                // Keyed by DataTable.TableName, which is the name GetChangeCount is later asked
                // for.
                _targetTableChangeCount[table.TableName] += 1;

            }
            else
            {
                _targetTableChangeCount.Add(table.TableName, 1);
            }
        }

        private int GetChangeCount(string tableName)
        {
            if (_targetTableChangeCount.ContainsKey(tableName))
                return _targetTableChangeCount[tableName];
            else
                return 0;
        }


        private void ProcessedField()
        {
            if (_statistics != null)
                this._statistics.TotalProcessedTargetFields++;
        }
        #endregion statistics

        #region Log Entries

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LogSkippedRow(Exception e, DataRow sourceRow)
        {

            string xml = ToXml(sourceRow);
            Log.CreateEntry(Strings.SkippedRow, LogType.NornerioLog, LogSeverity.Warning, Strings.Migration,
            string.Format(CultureInfo.CurrentCulture, Strings.SkippedRowBecause, e.Message, xml));                        
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LogSkippedField(Exception e, string mappingInformation, DataRow sourceRow)
        {
            string xml = ToXml(sourceRow);
            Log.CreateEntry(Strings.SkippedField, LogType.NornerioLog, LogSeverity.Warning, Strings.Migration,
            string.Format(CultureInfo.CurrentCulture, Strings.SkippedFieldBecause, e.Message, mappingInformation, xml));            
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LogFailedMigration(Exception e)
        {
            Log.CreateEntry(string.Format(CultureInfo.CurrentCulture, Strings.FailedMigrationBecause, e.Message), LogType.NornerioLog,
                LogSeverity.Error);
  
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LogSuccessfulCommit(string databaseId)
        {
             Log.CreateEntry(string.Format(CultureInfo.CurrentCulture, Strings.SuccessfulCommit, databaseId), LogType.NornerioLog,
                LogSeverity.Info);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LogFailedRollback(string databaseId, Exception e)
        {
            Log.CreateEntry(string.Format(CultureInfo.CurrentCulture, Strings.FailedToRollbackTransaction, databaseId, e.Message), LogType.NornerioLog,
                LogSeverity.Error);
        }

        #endregion Log Entries

    }
}
