/*
 * Each test builds its input in memory or in temporary files and calls one resolver entry point
 * directly, so no server or network is involved. Most tests are independent. The Gradle test
 * changes the process PATH, which stays changed for any test that runs after it in the same
 * process.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Peldera.ScaAppClient;
using Peldera.SourceResolver;
using Serilog.Events;
using Xunit;

namespace Peldera.ScaResolver.Tests
{
    public sealed class RulesTests
    {
        /// <summary>
        /// A minimal tree row with a fixed version "1" and package manager "Test", so a tree can be
        /// built from depth and name alone.
        /// </summary>
        private sealed class Row : TextTreeRow
        {
            public Row(int depth, string name)
            {
                Depth = depth;
                Name = name;
                Version = "1";
            }

            public override string PackageManager => "Test";
        }

        /// <summary>
        /// The cases cover a comma-separated list with spaces, case-insensitive matching
        /// ("App.CSPROJ" against "*.csproj"), a bare file name that must equal the whole last
        /// segment, "**" spanning any number of folders, and an empty pattern list that matches
        /// nothing.
        /// </summary>
        [Theory]
        [InlineData("*.js", "src/app.js", true)]
        [InlineData("*.js", "src/app.json", false)]
        [InlineData("package.json, *.csproj", "a/b/App.CSPROJ", true)]
        [InlineData("package.json", "a/other-package.json", false)]
        [InlineData("**/node_modules/**", "/repo/node_modules/x/index.js", true)]
        [InlineData("**/node_modules/**", "/repo/src/index.js", false)]
        [InlineData("test/**", "/repo/test/a/b.txt", true)]
        [InlineData("", "a.txt", false)]
        public void ScanFilePatternMatchesGlobs(string patterns, string path, bool expected)
        {
            Assert.Equal(expected, new ScanFilePattern(patterns).IsMatchingAnyPattern(path));
        }

        [Fact]
        public void TextTreeRowsBecomeChildrenOfTheNearestShallowerRow()
        {
            // Traced: a(0), b(1), c(2), d(1), e(0), c(1). Each row is attached to the nearest
            // earlier row that is shallower, so b and d go under a, c under b, and c again under
            // e. Only the depth-0 rows a and e are direct.
            var rows = new[] { new Row(0, "a"), new Row(1, "b"), new Row(2, "c"), new Row(1, "d"), new Row(0, "e"), new Row(1, "c") };

            var dependencies = TextTreeDependencyResolver<Row>.ResolveTreeDependencies(rows).ToDictionary(d => d.Id.Name);

            Assert.Equal(new[] { "b", "d" }, dependencies["a"].Children.Select(c => c.Name));
            Assert.Equal(new[] { "c" }, dependencies["b"].Children.Select(c => c.Name));
            Assert.Equal(new[] { "c" }, dependencies["e"].Children.Select(c => c.Name));
            Assert.Equal(new[] { "a", "e" }, dependencies.Values.Where(d => d.IsDirect).Select(d => d.Id.Name));
            // The two c rows must collapse into one dependency. Otherwise ToDictionary would throw
            // on the repeated name, and there would be six entries instead of five.
            Assert.Equal(5, dependencies.Count);
        }

        [Fact]
        public void PipTreeRowsAreReadInTheOldAndTheUtf8Drawing()
        {
            // Two drawings are mixed here. The old one indents two spaces per level before "- ".
            // The UTF-8 one uses "├── " and "│   └── ", four characters per level. A top row
            // carries its version after "==", and a child row carries it as the "installed" value
            // in brackets.
            var rows = PipTextTreeRow.ParseLines("a==1\n  - b [required: >=1, installed: 2]\n    - c [required: any, installed: 3]\nd==4\n├── e [required: >=1, installed: 5]\n│   └── f [required: any, installed: 6]\n└── g [required: any, installed: 7]\n");

            // Each expected string is name, depth, "=", version; for example "b1=2" is b at depth
            // 1 with 2 installed.
            Assert.Equal(new[] { "a0=1", "b1=2", "c2=3", "d0=4", "e1=5", "f2=6", "g1=7" }, rows.Select(r => r.Name + r.Depth + "=" + r.Version));
        }

        [Fact]
        public void GradleLeavesOutAProjectDependencyWithTheRowsUnderIt()
        {
            var folder = Path.Combine(Path.GetTempPath(), "scaresolver-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "core"));
            // The root build depends on project ':core' and on guava, and core depends on log4j.
            File.WriteAllText(Path.Combine(folder, "build.gradle"), "dependencies { implementation project(':core')\n implementation 'com.google.guava:guava:31.1-jre' }");
            File.WriteAllText(Path.Combine(folder, "core", "build.gradle"), "dependencies { implementation 'org.apache.logging.log4j:log4j-core:2.14.1' }");
            // Putting stubs/bin first on PATH makes any tool GradleService starts be found there
            // first. The expected rows include packages named in neither build file, so they come
            // from that tool's output.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(ScaResolverRunTests.RepositoryRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            var rows = new GradleService().ResolveDependencies(folder, false);

            Assert.Equal(new[] { "com.google.guava:guava", "com.google.guava:failureaccess", "org.checkerframework:checker-qual" }, rows.Select(r => r.Name));
            // The ':core' row and the log4j row under it are dropped, so guava moves up to be the
            // first row, at depth 0.
            Assert.Equal(0, rows.First().Depth);
        }

        [Fact]
        public void YarnLockParserReadsEntriesAndTheirDependencies()
        {
            var lockFile = Path.GetTempFileName();
            // The file has comment lines, extra blank lines, an entry headed by two quoted
            // specifiers, a resolved URL with a fragment, and both a dependencies and an
            // optionalDependencies section.
            File.WriteAllText(lockFile, "# generated\n# yarn lockfile v1\n\n\n\"@scope/a@^1.0.0\", \"@scope/a@^1.1.0\":\n  version \"1.2.0\"\n  resolved \"https://r/a.tgz#abc\"\n  dependencies:\n    b \"^2.0.0\"\n  optionalDependencies:\n    c \"~3.0.0\"\n\nb@^2.0.0:\n  version \"2.1.0\"\n");

            var entries = YarnLockParser.ParseFile(lockFile);

            // The key is the header's specifiers with their quotes removed, still joined by ", ".
            var a = entries["@scope/a@^1.0.0, @scope/a@^1.1.0"];
            Assert.Equal("1.2.0", a.Version);
            Assert.Equal("https://r/a.tgz#abc", a.Resolved);
            // Both sections are merged into one list, each item written as name@range.
            Assert.Equal(new[] { "b@^2.0.0", "c@~3.0.0" }, a.AllDependencies);
            Assert.Equal("2.1.0", entries["b@^2.0.0"].Version);
        }

        [Fact]
        public void YarnLockParserRejectsOtherVersions()
        {
            var lockFile = Path.GetTempFileName();
            File.WriteAllText(lockFile, "# generated\n__metadata:\n");

            // Assert.Throws requires exactly Exception, so a subclass thrown by the parser would
            // fail this test.
            Assert.Throws<Exception>(() => YarnLockParser.ParseFile(lockFile));
        }

        [Theory]
        [InlineData(SeverityThreshold.Low, 0, 0, 1, true)]
        [InlineData(SeverityThreshold.Medium, 0, 0, 1, false)]
        [InlineData(SeverityThreshold.Medium, 1, 0, 0, true)]
        [InlineData(SeverityThreshold.High, 0, 1, 0, false)]
        [InlineData(SeverityThreshold.None, 1, 1, 1, false)]
        public void ScanRiskCalculatorFailsFromTheThresholdUp(SeverityThreshold threshold, int high, int medium, int low, bool expected)
        {
            var summary = new RiskReportSummaryDto { HighVulnerabilityCount = high, MediumVulnerabilityCount = medium, LowVulnerabilityCount = low };

            Assert.Equal(expected, ScanRiskCalculator.IsThresholdExceeded(summary, threshold));
        }

        [Fact]
        public async Task JavascriptSha1IgnoresWhitespaceAndCommentsButPlainSha1DoesNot()
        {
            // Path.GetTempFileName creates an empty file. The ".js" names are different paths, and
            // WriteAllText creates them.
            var compact = Path.GetTempFileName() + ".js";
            var spaced = Path.GetTempFileName() + ".js";
            var url = Path.GetTempFileName() + ".js";
            var scheme = Path.GetTempFileName() + ".js";
            File.WriteAllText(compact, "function a(){return 1;}");
            // This is the same function as compact, but with a line comment, a block comment,
            // CRLF, tabs and spaces.
            File.WriteAllText(spaced, "// one\nfunction a() {\r\n\treturn /* the\nnumber */ 1;\n}\n");
            // This and the next file differ only in text inside a string literal, and their
            // JavaScript fingerprints must still differ.
            File.WriteAllText(url, "var u = \"http://x/\";");
            File.WriteAllText(scheme, "var u = \"http:\";");

            var javascript = new JavascriptSha1Collector();
            var plain = new Sha1Collector();

            Assert.Equal((await javascript.CollectFileFingerprintAsync(compact)).Value, (await javascript.CollectFileFingerprintAsync(spaced)).Value);
            Assert.NotEqual((await javascript.CollectFileFingerprintAsync(url)).Value, (await javascript.CollectFileFingerprintAsync(scheme)).Value);
            // The plain collector hashes the file as written, so whitespace and comments change
            // its result.
            Assert.NotEqual((await plain.CollectFileFingerprintAsync(compact)).Value, (await plain.CollectFileFingerprintAsync(spaced)).Value);
        }

        [Fact]
        public void CommandLineValuesBecomeTheExecutionOptions()
        {
            // The severity threshold is given in lower case and the teams as "a, b". The asserts
            // below expect Medium and the trimmed list ["a", "b"].
            var options = CliConfigurationProvider.GenerateExecutionOptions(new[]
            {
                "-s", "/src", "-p", "pw", "-a", "acme", "-u", "me", "-n", "proj", "--server_url", "http://s", "--authentication_server_url", "http://a",
                "--log_level", "Debug", "--severity_threshold", "medium", "-t", "a, b", "-q"
            });

            Assert.Equal(("/src", "pw", "acme", "me", "proj"), (options.ScanPath, options.Password, options.Account, options.Username, options.ProjectName));
            Assert.Equal(("http://s", "http://a"), (options.ServerUrl, options.AuthenticationServerUrl));
            Assert.Equal(LogEventLevel.Debug, options.LogLevel);
            Assert.Equal(SeverityThreshold.Medium, options.SeverityThreshold);
            Assert.Equal(new[] { "a", "b" }, options.ProjectTeams);
            Assert.True(options.Quiet);
            // No logs directory is given on the command line, so "logs" is the default.
            Assert.Equal("logs", options.LogsDirectory);
        }

        [Fact]
        public void UnconfiguredAccountIsRejected()
        {
            // Only the scan path and password are given. The missing account raises an
            // ArgumentException whose message names "Account".
            var exception = Assert.Throws<ArgumentException>(() => CliConfigurationProvider.GenerateExecutionOptions(new[] { "-s", "/src", "-p", "pw" }));

            Assert.Contains("Account", exception.Message);
        }
    }
}
