namespace Sage.Business.Transportation
{
    /// <summary>
    /// How much of a migration a TransformerException skips.
    /// </summary>
    public enum TransformerExceptionRollback
    {
        /// <summary>
        /// Only the field is skipped and keeps its default value.
        /// </summary>
        Column,
        /// <summary>
        /// The whole row is skipped.
        /// </summary>
        Record
    }
}
