namespace Peldera.SourceResolver
{
    /// <summary>
    /// Options of one scan, as the caller gives them.
    /// </summary>
    public sealed class ScanArguments : IScanArguments
    {
        public bool ShouldResolveDependenciesLocally { get; set; } = true;

        public ScanFilePattern ExcludePatterns { get; set; } = new ScanFilePattern();

        public bool ShouldReplaceGradleWrapperFiles { get; set; }

        public string NpmPartialResultsFallbackScriptPath { get; set; }

        public bool IgnoreDevDependencies { get; set; }
    }
}
