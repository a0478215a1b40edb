using System.Collections.ObjectModel;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// The whole map: the databases it uses and the targets it fills, in order.
    /// </summary>
    public class Targets
    {
        private Collection<Database> _databaseCollection = new Collection<Database>();
        private Collection<Target> _targetCollection = new Collection<Target>();

        public Collection<Database> DatabaseCollection
        {
            get { return this._databaseCollection; }
        }

        public Collection<Target> TargetCollection
        {
            get { return this._targetCollection; }
        }
    }
}
