namespace Sage.Business.Transportation
{
    /// <summary>
    /// Receives the progress of a migration as it is performed.
    /// </summary>
    public interface IProgress
    {
        /// <summary>
        /// The number of steps of the current stage.
        /// </summary>
        int Max { get; set; }

        /// <summary>
        /// The step of the current stage that is being performed.
        /// </summary>
        int Current { get; set; }

        /// <summary>
        /// A line that tells what is being performed.
        /// </summary>
        string Status { get; set; }
    }
}
