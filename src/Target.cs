using System.Collections.ObjectModel;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// A target table of the map, filled from a source query through its field mappings.
    /// </summary>
    public class Target
    {
        /// <summary>
        /// What a migration does with a row that the ConflictQuery finds in the target already.
        /// </summary>
        public enum ConflictResolution
        {
            None,
            Ignore,
            Update
        }

        private string _sourceDatabase = "";
        private string _targetDatabase = "";
        private string _table = "";
        private string _query = "";
        private string _synchronizationQuery = "";
        private string _conflictQuery = "";
        private string _rowChecker = "";
        private ConflictResolution _conflictResolutionChoice;
        private Collection<TargetField> _fieldCollection = new Collection<TargetField>();

        public string SourceDatabase
        {
            get { return this._sourceDatabase; }
            set { this._sourceDatabase = value; }
        }

        public string TargetDatabase
        {
            get { return this._targetDatabase; }
            set { this._targetDatabase = value; }
        }

        public string Table
        {
            get { return this._table; }
            set { this._table = value; }
        }

        public string Query
        {
            get { return this._query; }
            set { this._query = value; }
        }

        public string SynchronizationQuery
        {
            get { return this._synchronizationQuery; }
            set { this._synchronizationQuery = value; }
        }

        public string ConflictQuery
        {
            get { return this._conflictQuery; }
            set { this._conflictQuery = value; }
        }

        /// <summary>
        /// The assembly-qualified type name of an IRowChecker, or empty.
        /// </summary>
        public string RowChecker
        {
            get { return this._rowChecker; }
            set { this._rowChecker = value; }
        }

        public ConflictResolution ConflictResolutionChoice
        {
            get { return this._conflictResolutionChoice; }
            set { this._conflictResolutionChoice = value; }
        }

        public Collection<TargetField> FieldCollection
        {
            get { return this._fieldCollection; }
        }
    }
}
