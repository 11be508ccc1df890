namespace Peldera.SourceResolver
{
    /// <summary>
    /// Filters of a folder analysis, applied in the order FolderAnalyzer gives them.
    /// </summary>
    public sealed class FolderAnalyzerParameters
    {
        public ScanFilePattern ExcludePattern { get; set; } = new ScanFilePattern();

        public ScanFilePattern IncludePattern { get; set; } = new ScanFilePattern();

        public ScanFilePattern UserExcludePattern { get; set; } = new ScanFilePattern();
    }
}
