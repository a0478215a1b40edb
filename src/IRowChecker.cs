using System.Data;

namespace Sage.Business.Transportation
{
    /// <summary>
    /// Checks a target row before it is added; throws a TransformerException to skip it.
    /// </summary>
    public interface IRowChecker
    {
        void CheckRow(DataRow row, DataTable targetTable, ITransformInformation information);
    }
}
