/*
 * Contract for scanning a folder, under filter parameters, into metadata for each file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Peldera.SourceResolver
{
    public interface IFolderAnalyzer
    {
        Task<IReadOnlyCollection<FileMetadata>> AnalyzeFolderAsync(string scanPath, FolderAnalyzerParameters folderAnalyzerParameters);
    }
}
