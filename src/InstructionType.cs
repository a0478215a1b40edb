namespace Sage.Business.Transportation
{
    /// <summary>
    /// Values for the type of synchronization to perform.
    /// </summary>
    public enum InstructionType
    {
        /// <summary>
        /// The numeric values are explicit so that stored or passed integers keep their meaning.
        /// </summary>
        Insert = 0,
        Update = 1,
        Delete = 2
    }
}
