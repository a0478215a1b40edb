// Stand-in for the outside assembly Sage.AOF, written from its callers in src/.
using System.Collections.Generic;

namespace Sage.AOF
{
    /// <summary>
    /// Named run-time parameters handed to transformers.
    /// </summary>
    public class WorkingSet : Dictionary<string, object>
    {
    }

    /// <summary>
    /// A provider that needs licences before it writes; nothing here implements it.
    /// </summary>
    public interface IRequireLicensing
    {
        void ApplyLicenses(string[] licenses);
    }
}
