/*
 * Walks a directory tree, filters its files and fingerprints the remaining ones in parallel
 * through a TPL Dataflow action block, producing one FileMetadata per file. AnalyzeFolderAsync
 * lists the files up front, sends each path to the block, then completes the block and waits.
 * AnalyzeFileAsync runs on the block's workers and adds results to a shared concurrent bag, so the
 * output order is not the input order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Peldera.Infra;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;

namespace Peldera.SourceResolver
{
    public sealed class FolderAnalyzer : IFolderAnalyzer
    {
        static readonly IExtendedLogger Logger = LogManager.GetCurrentClassLogger();

        readonly CancellationToken _cancellationToken;
        readonly IFingerprintService _fingerprintService;
        
        /// <summary>
        /// The same token bounds both SendAsync and the block's options, so cancelling it stops
        /// both feeding paths in and processing them.
        /// </summary>
        public FolderAnalyzer(IFingerprintService fingerprintService, CancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _fingerprintService = fingerprintService;
        }

        public async Task<IReadOnlyCollection<FileMetadata>> AnalyzeFolderAsync(string scanPath, FolderAnalyzerParameters folderAnalyzerParameters)
        {
            Ensure.NotNullOrWhitespace(nameof(scanPath), scanPath);
            Ensure.DirectoryExists(scanPath);
            
            Logger.Info("Starting folder analysis", new { scanPath });

            var analyzedFiles = new ConcurrentBag<FileMetadata>();

            var fileAnalyzingBlock = CreateActionBlock(scanPath, analyzedFiles);

            // The whole tree is listed and filtered eagerly, before any file is analyzed.
            var allFiles = Directory.GetFiles(scanPath, "*.*", SearchOption.AllDirectories)
                                    .Where(filePath => ShouldAnalyzeFile(filePath, folderAnalyzerParameters))
                                    .ToList();
            
            Logger.Info($"Found a total of {allFiles.Count} files to analyze", null);
            
            // SendAsync waits while the block already holds its bounded capacity of paths, which
            // throttles the producer instead of buffering every path.
            await allFiles.ForEachAsync(async filePath => await fileAnalyzingBlock.SendAsync(filePath, _cancellationToken));

            await fileAnalyzingBlock.CompleteAndWaitAsync();
            
            Logger.Info("Finished folder analysis", new { scanPath, analyzedFiles = analyzedFiles.Count});
            
            return analyzedFiles;
        }
        
        async Task AnalyzeFileAsync(string fullFilePath, string scanPath, ConcurrentBag<FileMetadata> outputBag)
        {
            Logger.Debug($"Analyzing file {fullFilePath}", null);
            
            // For example, a scanPath of "/data/src" and a file "/data/src/lib/a.js" give
            // "lib/a.js".
            var relativeFilePath = Path.GetRelativePath(scanPath, fullFilePath);
            var fileInfo = new FileInfo(fullFilePath);
            
            var fileMetadata = new FileMetadata(relativeFilePath, fileInfo.Length, await _fingerprintService.CollectFingerprintsAsync(fullFilePath));
            
            outputBag.Add(fileMetadata);
        }
        
        /// <summary>
        /// The rule order sets precedence: the const exclude patterns override everything, and the
        /// const include patterns override the user exclusions. Any other file is kept unless a
        /// user exclude pattern matches it. For example, a path that matches both a const include
        /// pattern and a user exclude pattern is analyzed.
        /// </summary>
        static bool ShouldAnalyzeFile(string fullPath, FolderAnalyzerParameters folderAnalyzerParameters)
        {
            if (folderAnalyzerParameters.ExcludePattern.IsMatchingAnyPattern(fullPath))
            {
                Logger.Debug($"FolderAnalyzer excluded {fullPath} by const exclude patterns", null);
                return false;
            }
            
            if (folderAnalyzerParameters.IncludePattern.IsMatchingAnyPattern(fullPath))
            {
                Logger.Debug($"FolderAnalyzer included {fullPath} by const include patterns", null);
                return true;
            }

            if (!folderAnalyzerParameters.UserExcludePattern.IsMatchingAnyPattern(fullPath))
            {
                Logger.Debug($"FolderAnalyzer included {fullPath} by un matching user excluded patterns", null);
                return true;
            }
            
            Logger.Debug($"FolderAnalyzer excluded {fullPath} by user excluded patterns", null);
            return false;
        }

        ActionBlock<string> CreateActionBlock(string scanPath, ConcurrentBag<FileMetadata> outputBag)
        {
            // At most 8 files are fingerprinted at once. The capacity of 1000 counts both queued
            // and in-progress paths.
            var executionDataflowBlockOptions = new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = 1000,
                CancellationToken = _cancellationToken,
                MaxDegreeOfParallelism = 8
            };
            
            // If AnalyzeFileAsync throws, the ActionBlock faults and stops accepting or processing
            // further paths.
            return new ActionBlock<string>(
                async filePath => await AnalyzeFileAsync(filePath, scanPath, outputBag),
                executionDataflowBlockOptions
            );
        }
    }
}
