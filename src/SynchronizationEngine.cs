using System;
using System.Collections.Generic;
using System.Data;
using Sage.Data.AOF;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// The worker class. Performs the data mapping duties. This class is executing a given syncmap and is not designed to be a general object. The general object is the Synchronizer class which has a private instance of this class.
    /// </summary>
    internal sealed class SynchronizationEngine
    {
        /// <summary>
        /// Set by Initialize. SyncTables depends on connections and transformers that
        /// Synchronizer.Setup fills in beforehand.
        /// </summary>
        private Targets _map;
        private Target _currentTarget;
        private Dictionary<string, ITransformer> _transformers = new Dictionary<string, ITransformer>();
        private Dictionary<string, IConnectionInfo> _connections = new Dictionary<string, IConnectionInfo>();

        public SynchronizationEngine()
        {
        }

        public Dictionary<string, ITransformer> Transformers
        {
            get
            {
                return this._transformers;
            }
        }

        public Targets Map
        {
            get
            {
                return this._map;
            }
        }

        public Dictionary<string, IConnectionInfo> Connections
        {
            get
            {
                return this._connections;
            }
        }

        /// <summary>
        /// Sets the internal map of XML data that will be used on next execution.
        /// </summary>
        /// <param name="map">The Id of the Data Map.</param>
        public void Initialize(Targets map)
        {
            this._map = map;
        }

        /// <summary>
        /// Executes a specific synchronization action on all the tables defined in the build set.
        /// </summary>
        /// <param name="target">The target that this synchronization should use.</param>
        /// <param name="keys">The primary key value of the record for the source data.</param>
        /// <param name="type">The kind of action to take when performing the synchronization.</param>
        public void SyncTables(Target target, Dictionary<string, string> keys, InstructionType type)
        {
            _currentTarget = target;
            string syncquery = target.SynchronizationQuery;
            foreach (string key in keys.Keys)
            {
                string token = string.Format(System.Globalization.CultureInfo.CurrentCulture, "@{0}", key);
                // Each "@key" token in the sync query is replaced by the raw key value with single
                // quotes doubled, so the query text is expected to wrap the token in quotes
                // itself. For example, a key value of O'Neil becomes O''Neil. A token followed by
                // more of a name, such as @CUST in @CUSTNO, is left for its own key.
                string value = EscapeLiteral(keys[key]);
                syncquery = System.Text.RegularExpressions.Regex.Replace(syncquery, System.Text.RegularExpressions.Regex.Escape(token) + @"(?!\w)", delegate { return value; });
            }

            string targetQuery = "";
            DataTable sourceTable = GetSourceTable(target, syncquery);
            DataTable targetTable = GetTargetTable(target, syncquery, out targetQuery);
            
            // The row counts decide the action. No source row and some target row means delete, a
            // source row and no target row means insert, and rows on both sides means update. The
            // type argument is not consulted here.
            if (sourceTable.Rows.Count == 0)
            {
                if (targetTable.Rows.Count != 0)
                {
                    ExecuteDelete(target, keys);
                }
            }
            else if (targetTable.Rows.Count == 0)
            {
                ExecuteInsert(targetQuery,sourceTable, targetTable, target);
            }
            else
            {
                ExecuteUpdate(targetQuery,sourceTable, targetTable, target);
            }
        }

        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        private void ExecuteInsert(string targetQuery, DataTable sourceTable, DataTable targetTable, Target target)
        {
            // The empty row is added to the table before mapping, because RunFieldMap always
            // writes into Rows[0].
            DataRow newRow = targetTable.NewRow();
            targetTable.Rows.Add(newRow);
            
            RunFieldMap(sourceTable, targetTable, target.FieldCollection);

            DataAccessor accessor = new DataAccessor(this.Connections[target.TargetDatabase]);
            accessor.UpdateFromDataTable(targetQuery, targetTable);
        }

        private void ExecuteUpdate(string targetQuery, DataTable sourceTable, DataTable targetTable, Target target)
        {
            RunFieldMap(sourceTable, targetTable, target.FieldCollection);

            DataAccessor accessor = new DataAccessor(this.Connections[target.TargetDatabase]);
            accessor.UpdateFromDataTable(targetQuery, targetTable);
        }

        private void ExecuteDelete(Target target, Dictionary<string, string> keys)
        {
            DataAccessor accessor = new DataAccessor(this.Connections[target.TargetDatabase]);

            // The key names are inserted into the command as written. Only the values are quoted
            // and escaped.
            string command = string.Format(System.Globalization.CultureInfo.CurrentCulture, "delete from {0} where ", target.Table);
            List<string> keysAsString = new List<string>();
            foreach (string key in keys.Keys)
            {
                keysAsString.Add(string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}='{1}'", key, EscapeLiteral(keys[key])));
            }
            command += string.Join(" AND ", keysAsString.ToArray());

            accessor.ExecuteNonQueryCommand(command);
        }

        private void RunFieldMap(DataTable source, DataTable target, System.Collections.ObjectModel.Collection<TargetField> fieldCollection)
        {
            foreach (DataRow sourceRow in source.Rows)
            {
                // Every source row writes into the single target row. The source and target tables
                // are both limited to at most one row, so this loop runs at most once.
                DataRow targetRow = target.Rows[0];
                // traverse field collection in target for each row in source.
                foreach (TargetField field in fieldCollection)
                {
                    if (field.Mapped)
                    {
                        // The transformer receives the values of all the listed source fields.
                        // Without a transformer, only the first source field is copied, and an
                        // empty source collection fails on index 0.
                        if (this._transformers.ContainsKey(field.Transformer))
                        {
                            targetRow[field.Name] = this._transformers[field.Transformer].Transform(field.TransformerParams, this.GetSourceFields(field.SourceCollection, sourceRow));
                            continue;
                        }

                        targetRow[field.Name] = this.GetSourceFields(field.SourceCollection, sourceRow)[0];
                    }
                }
            }
        }

        private object[] GetSourceFields(System.Collections.ObjectModel.Collection<SourceField> sourceFields, DataRow sourceRow)
        {
            List<Object> returnObjects = new List<Object>();
            foreach (SourceField field in sourceFields)
            {
                if (this.Transformers.ContainsKey(field.Transformer))
                {
                    returnObjects.Add(this.Transformers[field.Transformer].Transform(field.TransformerParams, sourceRow[field.Name]));
                }
                else
                {
                    returnObjects.Add(sourceRow[field.Name]);
                }
            }
            return returnObjects.ToArray();
        }

        private DataTable GetSourceTable(Target target, string syncquery)
        {
            DataAccessor accessor = new DataAccessor(this.Connections[target.SourceDatabase]);
            DataTable table = accessor.GetDataTable(syncquery);
            // One record key must select at most one row. More than one row is treated as a
            // mapping error rather than picking a row.
            if (table.Rows.Count > 1)
            {
                throw new DataException(Migration.TooManyRows);
            }
            else
            {
                return table;
            }
        }

        private DataTable GetTargetTable(Target target, string syncquery, out string targetQuery)
        {
            // Finds the table list after FROM, either at the end of the query or just before
            // WHERE. The case-insensitive flag at the start of the pattern applies to both
            // alternatives, so a lowercase "from ... where" query matches as well.
            System.Text.RegularExpressions.Regex tablePattern = new System.Text.RegularExpressions.Regex(@"(?i)[ ]+FROM[ ]+(?'tables'[a-zA-Z0-9_/'\| ,]*)\Z|[ ]+FROM[ ]+(?'tables'[a-zA-Z0-9_/'\| ,]*) WHERE");
            System.Text.RegularExpressions.MatchEvaluator evaluator = new System.Text.RegularExpressions.MatchEvaluator(this.TableReplacer);

            // Only the first match is rewritten, so the target query keeps the same WHERE clause
            // as the source query but points at the target table.
            targetQuery = tablePattern.Replace(syncquery, evaluator,1);
            
            DataAccessor accessor = new DataAccessor(this.Connections[target.TargetDatabase]);
            DataTable table = accessor.GetDataTable(targetQuery);
            if (table.Rows.Count > 1)
            {
                throw new DataException(Migration.TooManyRows);
            }
            else
            {
                return table;
            }
        }

        private string TableReplacer(System.Text.RegularExpressions.Match match)
        {
            // _currentTarget must be set before this runs, which SyncTables does on its first
            // line.
            return match.Value.Replace(match.Groups["tables"].Value, this._currentTarget.Table);
        }
    }
}
