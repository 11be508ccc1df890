/*
 * Scans a path asynchronously with the given arguments, producing a SourceResolverResult.
 */
using System.Threading.Tasks;

namespace Peldera.SourceResolver
{
    public interface ISourceResolver
    {
        Task<SourceResolverResult> ScanProjectAsync(string scanPath, ScanArguments scanArguments);
    }
}
