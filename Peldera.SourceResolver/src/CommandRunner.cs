using System.ComponentModel;
using System.Diagnostics;
using Peldera.SourceResolver.Exceptions;

namespace Peldera.SourceResolver
{
    /// <summary>
    /// Runs the package managers' commands.
    /// </summary>
    public static class CommandRunner
    {
        /// <summary>
        /// Returns the standard output; a non-zero exit code throws with the standard error.
        /// </summary>
        public static string Run(string workingDirectory, string fileName, params string[] arguments)
        {
            var (exitCode, output, error) = Execute(workingDirectory, fileName, arguments);
            if (exitCode != 0)
            {
                throw new PackageManagerException($"{fileName} {string.Join(" ", arguments)} failed with exit code {exitCode}: {error}{output}");
            }

            return output;
        }

        /// <summary>
        /// Returns the standard output whatever the exit code, for tools that report problems by
        /// their exit code along with a complete output.
        /// </summary>
        public static string RunForOutput(string workingDirectory, string fileName, params string[] arguments)
            => Execute(workingDirectory, fileName, arguments).Output;

        private static (int ExitCode, string Output, string Error) Execute(string workingDirectory, string fileName, string[] arguments)
        {
            var startInfo = new ProcessStartInfo(fileName)
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            foreach (var argument in arguments)
            {
                startInfo.ArgumentList.Add(argument);
            }

            using (var process = Process.Start(startInfo))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        /// <summary>
        /// True when the command starts in the working directory and answers the given arguments
        /// successfully.
        /// </summary>
        public static bool IsInstalled(string workingDirectory, string fileName, params string[] arguments)
        {
            try
            {
                Run(workingDirectory, fileName, arguments);
                return true;
            }
            catch (Win32Exception)
            {
                return false;
            }
            catch (PackageManagerException)
            {
                return false;
            }
        }
    }
}
