using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

using Sage.Data.AOF;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// What a migration tells its transformers and row checkers of the map and of the row being mapped.
    /// </summary>
    public interface ITransformInformation
    {
        Dictionary<string, ITransformer> Transformers { get; }
        Dictionary<string, IConnectionInfo> Connections { get; }
        Collection<Target> Targets { get; }
        Targets Map { get; }
        string MapFileName { get; }
        Sage.AOF.WorkingSet RunTimeParameters { get; }
        IConnectionInfo SourceConnection { get; }
        IConnectionInfo CurrentTargetConnection { get; }
        DataRow CurrentSourceRow { get; }
        DataRow CurrentTargetRow { get; }
        string TargetFieldName { get; }
        string SourceQuery { get; }

        /// <summary>
        /// Returns a target table, as this run has made it when its target has already been processed.
        /// </summary>
        DataTable GetTargetTable(string table);

        /// <summary>
        /// Returns the names of the source fields of the target field being mapped.
        /// </summary>
        string[] GetSourceFieldNames();
    }
}
