using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// A set of glob patterns. A pattern without a slash is matched against the file name
    /// (e.g. *.js, package.json); one with a slash against the end of the path (e.g.
    /// **/node_modules/**). * stays inside one folder, ** crosses folders; case is ignored.
    /// </summary>
    public sealed class ScanFilePattern
    {
        readonly List<string> _patterns = new List<string>();
        readonly List<Regex> _regexes = new List<Regex>();

        public ScanFilePattern()
        {
        }

        /// <summary>
        /// Takes a comma separated list; blank entries are skipped.
        /// </summary>
        public ScanFilePattern(string commaSeparatedPatterns)
        {
            foreach (var pattern in (commaSeparatedPatterns ?? string.Empty).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                AddPattern(pattern);
            }
        }

        public void AppendPatterns(ScanFilePattern other)
        {
            foreach (var pattern in other._patterns.Where(p => !_patterns.Contains(p)))
            {
                AddPattern(pattern);
            }
        }

        public bool IsMatchingAnyPattern(string path)
        {
            var normalizedPath = path.Replace('\\', '/');
            return _regexes.Any(r => r.IsMatch(normalizedPath));
        }

        void AddPattern(string pattern)
        {
            var glob = pattern.Replace('\\', '/');
            var body = Regex.Escape(glob).Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*").Replace(@"\*", "[^/]*").Replace(@"\?", "[^/]");
            _patterns.Add(pattern);
            _regexes.Add(new Regex("(^|/)" + body + "$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant));
        }
    }
}
