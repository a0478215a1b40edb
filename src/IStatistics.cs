namespace Sage.Business.Transportation
{
    /// <summary>
    /// Receives the counts of what a migration has processed and skipped.
    /// </summary>
    public interface IStatistics
    {
        int TotalProcessedTargetRows { get; set; }
        int TotalProcessedTargetFields { get; set; }
        int TotalSkippedTargetRows { get; set; }
        int TotalSkippedTargetFields { get; set; }
    }
}
