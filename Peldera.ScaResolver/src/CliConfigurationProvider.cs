/*
 * Builds the resolver's run settings in two steps: it reads an INI file that sits beside the
 * running executable, then parses the command line, where each optional parameter uses the INI
 * value as its default. LoadConfiguration must run before ParseCommandLineArgs because those INI
 * values are built into the parser definition. Parsing fills a fresh ScaResolverConfiguration
 * inside the FluentArgs callback. A mandatory value that is still missing raises
 * ArgumentException, which the caller turns into a parsing exit code. Settings that have no
 * command-line parameter, such as the logs directory and the retry limits, are copied straight
 * from the INI file.
 */
using Config.Net;
using FluentArgs;
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using Peldera.Infra;

namespace Peldera.ScaResolver
{
    public static class CliConfigurationProvider
    {
        private const string ConfigurationFile = "Configuration.ini";

        public static ScaResolverConfiguration GenerateExecutionOptions(string[] args)
        {
            // Unwrapping the inner exception lets an ArgumentException thrown inside the parse
            // callback reach Main's ArgumentException handler, instead of arriving there as a
            // TargetInvocationException.
            try
            {
                var configuration = LoadConfiguration();
                return ParseCommandLineArgs(args, configuration);
            }
            catch (TargetInvocationException e)
            {
                // FluentArgs has a bug as exceptions are nested improperly
                throw e.InnerException;
            }
        }

        private static IScaResolverConfiguration LoadConfiguration()
        {
            return new ConfigurationBuilder<IScaResolverConfiguration>()
                .UseIniFile(GetConfigurationFile())
                .Build();
        }

        private static string GetConfigurationFile()
        {
            // The file is looked up next to the process executable, not in the working directory.
            // If MainModule is unavailable, the null directory becomes an empty string and the
            // bare file name resolves against the current directory.
            var currentAppLocation = Process.GetCurrentProcess().MainModule?.FileName;
            return Path.Combine(Path.GetDirectoryName(currentAppLocation) ?? string.Empty, ConfigurationFile);            
        }

        private static ScaResolverConfiguration ParseCommandLineArgs(string[] args, IScaResolverConfiguration configuration)
        {
            // The product version of the executing assembly is shown both in the help description
            // and by the version flag.
            var scaResolverVersion = FileVersionInfo
                .GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;

            var scaResolverConfiguration = new ScaResolverConfiguration();
            
            // Only the scan path and password are required with no INI fallback; the other
            // parameters take their defaults from the loaded INI values, so a command-line value
            // overrides the file. The Call lambda receives the values in the reverse of their
            // declaration order: account, declared last, comes first, and scan path, declared
            // first, comes last. A new parameter therefore needs its lambda added at the front.
            bool parsed = FluentArgsBuilder.New()
              .RegisterDefaultHelpFlags()
              .WithApplicationDescription("CxSCA Resolver tool." + Environment.NewLine +
                                          $"Version: {scaResolverVersion}" + Environment.NewLine +
                                          "Looking for configuration file 'Configuration.ini'")
              .Given.Flag("-v", "--version")
              .Then(() =>
                  {
                      Console.Write($"CxSCA Resolver {scaResolverVersion}" + Environment.NewLine);
                      // Exiting here ends the process as soon as the version flag is handled, so
                      // no other parameter is validated and nothing is returned.
                      Environment.Exit(0);
                  }
              )
              .Parameter("-s", "--scan_path")
              .WithDescription("Target directory to scan")
              .IsRequired()
              .Parameter("-n", "--project_name")
              .WithDescription("Name of the project to use (If the project doesn't exist, it will be created)")
              .IsOptionalWithDefault(configuration.ProjectName)
              .Parameter("-e", "--excludes")
              .WithDescription("File pattern to exclude from scan (comma separated)")
              .IsOptionalWithDefault(configuration.ExcludePatterns)
              .Parameter("--server_url")
              .WithDescription("URL of the ScaApp API endpoint")
              .IsOptionalWithDefault(configuration.ServerUrl)
              .Parameter("--authentication_server_url")
              .WithDescription("URL of the authentication server endpoint")
              .IsOptionalWithDefault(configuration.AuthenticationServerUrl)
              .Parameter<Serilog.Events.LogEventLevel>("--log_level")
              .WithDescription("Logging level")
              .IsOptionalWithDefault(configuration.LogLevel)
              .Flag("-q", "--quiet")
              .WithDescription("If set, logs will not be written to stdout")
              .Parameter<SeverityThreshold>("--severity_threshold")
              .WithDescription("The vulnerability severity level from which to return an error exit code")
              .IsOptionalWithDefault(configuration.SeverityThreshold)
              .Parameter("-u", "--username")
              .WithDescription("Authentication server username")
              .IsOptionalWithDefault(configuration.Username)
              .Parameter("-t", "--project_teams")
              .WithDescription("Comma separated teams to be assigned to the project")
              .IsOptional()
              .Parameter("-p", "--password")
              .WithDescription("Authentication server password")
              .IsRequired()
              .Parameter("-a", "--account")
              .WithDescription("Authentication server account")
              .IsOptionalWithDefault(configuration.Account)
              .Call(
                  (account) => (password) => (projectTeams) => (username) => (severityThreshold) => (quiet) => (logLevel) => (authenticationServerUrl) => (serverUrl) => (excludes) => (projectName) =>
                     (scanPath) =>
                  {
                      // ThrowIfArgumentIsNull rejects values that are still null after both
                      // sources, for example an account given neither by -a nor in the INI file;
                      // the message uses the INI property name.
                      scaResolverConfiguration.Account =
                          account.ThrowIfArgumentIsNull(nameof(configuration.Account));

                      scaResolverConfiguration.Password = password;

                      scaResolverConfiguration.Username =
                          username.ThrowIfArgumentIsNull(nameof(configuration.Username));
                      scaResolverConfiguration.SeverityThreshold = severityThreshold;
                      scaResolverConfiguration.Quiet = quiet;
                      scaResolverConfiguration.LogLevel = logLevel;
                      scaResolverConfiguration.AuthenticationServerUrl =
                          authenticationServerUrl.ThrowIfArgumentIsNull(nameof(configuration
                              .AuthenticationServerUrl));

                      scaResolverConfiguration.ServerUrl =
                          serverUrl.ThrowIfArgumentIsNull(nameof(configuration.ServerUrl));
                      scaResolverConfiguration.ExcludePatterns = excludes;

                      scaResolverConfiguration.ProjectName =
                          projectName.ThrowIfArgumentIsNull(nameof(configuration.ProjectName));
                      scaResolverConfiguration.ScanPath = scanPath;
                      // The settings from here on have no command-line parameter and come only
                      // from the INI file.
                      scaResolverConfiguration.ShouldResolveDependenciesLocally =
                          configuration.ShouldResolveDependenciesLocally;
                      scaResolverConfiguration.ScanReportMaxRetires = configuration.ScanReportMaxRetires;
                      
                      // A value such as "teamA, teamB" is split on commas and trimmed to "teamA"
                      // and "teamB"; when -t is absent, the null-conditional yields null before
                      // EmptyIfNull.
                      scaResolverConfiguration.ProjectTeams = (projectTeams?.Split(",").Select(it => it.Trim()))
                          .EmptyIfNull().ToList();

                      scaResolverConfiguration.ScanReportWaitForFinishDelayInSeconds = configuration
                          .ScanReportWaitForFinishDelayInSeconds;

                      scaResolverConfiguration.LogsDirectory = configuration.LogsDirectory
                          .ThrowIfArgumentIsNull(nameof(configuration.LogsDirectory));

                      scaResolverConfiguration.ScaAppUrl =
                          configuration.ScaAppUrl;

                  })
              .Parse(args);

            // A false result means FluentArgs rejected the arguments; it is raised as
            // ArgumentException so that Main exits with the parsing error code.
            if (!parsed)
            {
                throw new ArgumentException("Parsing of the arguments has failed are invalid (-h for help)");
            }
            
            return scaResolverConfiguration;
        }
        
        /// <summary>
        /// This extension passes a non-null string through unchanged and otherwise throws
        /// ArgumentException naming the setting; it is applied to the values that may still be null
        /// after parsing.
        /// </summary>
        private static string ThrowIfArgumentIsNull(this string argument, string argumentName)
        {
            return argument ?? throw new ArgumentException($"\"{argumentName}\" is not configured (-h for help)");
        }
    }
}
