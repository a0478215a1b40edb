namespace Sage.Business.Transportation
{
    /// <summary>
    /// A database of the map, which targets name by its Id.
    /// </summary>
    public class Database
    {
        private string _id = "";
        private string _databaseType = "";
        private string _databaseName = "";

        public string Id
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// The assembly-qualified type name of the IConnectionInfo, made with DatabaseName.
        /// </summary>
        public string DatabaseType
        {
            get { return this._databaseType; }
            set { this._databaseType = value; }
        }

        public string DatabaseName
        {
            get { return this._databaseName; }
            set { this._databaseName = value; }
        }
    }
}
