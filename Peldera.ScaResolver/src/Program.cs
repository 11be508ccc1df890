/*
 * Runs one scan end to end: it parses settings, sets up logging, builds an Autofac container, runs
 * the scan executor, prints warnings and a summary, then turns the outcome into a process exit
 * code. Main keeps argument failures, which exit with the parsing code, apart from everything that
 * happens later. RunLogic maps authentication failures, unfinished scans, threshold breaches and
 * other errors to their own ErrorCodes values. All methods share the static logger, which exists
 * only after InitLogger, so RunLogic calls InitLogger first.
 */
using Autofac;
using Peldera.Infra;
using Peldera.ScaAppClient;
using Peldera.SourceResolver;
using Peldera.Logging.Abstractions.Interfaces;
using Peldera.Logging.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Peldera.ScaResolver
{
    public static class Program
    {
        /// <summary>
        /// InitLogger sets this field; it stays null if startup fails before that point, which is
        /// why Main calls it through a null-conditional.
        /// </summary>
        private static IExtendedLogger _logger;

        public static void Main(string[] args)
        {
            ScaResolverConfiguration opts;
            try
            {
                opts = CliConfigurationProvider.GenerateExecutionOptions(args);
            }
            catch (OperationCanceledException)
            {
                // An OperationCanceledException raised while handling the arguments is treated as
                // a parsing failure and exits without printing a message.
                Environment.Exit((int)ErrorCodes.ParsingError);
                return;
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                Environment.Exit((int)ErrorCodes.ParsingError);
                return;
            }

            try
            {
                RunLogic(opts).Await();
            }
            catch (Exception e)
            {
                // Errors that escape RunLogic are written to the console because the logger may
                // not exist yet.
                Console.WriteLine("An unexpected error occured: " + e.Message);
                _logger?.Debug(e.StackTrace);
                Environment.Exit((int)ErrorCodes.InternalError);
            }
        }

        private static async Task RunLogic(ScaResolverConfiguration opts)
        {
            // Logging is initialised before anything else because every later step writes through
            // _logger.
            InitLogger(opts);
            // opts is passed as IScaAppClientConfiguration, so the client module reads its
            // settings from the same object.
            var container = CreateContainer(opts);
            var accessControlCredentials = CreateAccessControlCredentials(opts);

            _logger.Info("Starting scan from:" + opts.ScanPath);

            try
            {
                var scaAppResult = await container.Resolve<ScanExecutor>().ScanProjectAsync(opts.ProjectName,
                    opts.ScanPath, new ScanArguments
                    {
                        ShouldResolveDependenciesLocally = opts.ShouldResolveDependenciesLocally,ExcludePatterns = new ScanFilePattern(opts.ExcludePatterns)
                    }, accessControlCredentials, opts.ScaAppUrl);

                _logger.Info($"Scan Id: {scaAppResult.ScanId}");
                
                // A scan that did not reach Done exits with InternalError before the warnings,
                // summary or threshold are examined.
                if (scaAppResult.ScanStatusCode != ScanStatusCode.Done)
                {
                    _logger.Info($"Scan was not successful with status: {scaAppResult.ScanStatusCode}");
                    Environment.Exit((int)ErrorCodes.InternalError);
                }

                PrintRiskReportWarnings(scaAppResult.RiskReportWarnings);

                PrintScanSummary(scaAppResult);

                // The threshold is checked after the summary is printed, so the counts are shown
                // even when the process then exits with ExceededVulnerabilitySeverityThreshold.
                if (ScanRiskCalculator.IsThresholdExceeded(scaAppResult.RiskReportSummary, opts.SeverityThreshold))
                {
                    _logger.Warning(
                        $"Threshold exceeded! Scan indicates your project has vulnerabilities with severity {opts.SeverityThreshold}, exceeding your predefined threshold.Review report for more detailed information");
                    Environment.Exit((int)ErrorCodes.ExceededVulnerabilitySeverityThreshold);
                }
            }
            catch (UnexpectedAuthenticationResponseException e)
            {
                // Both authentication exception types share the AuthenticationFailure exit code;
                // the message is logged at error level and the stack trace at debug level.
                _logger.Error("Error while trying to authenticate: "+e.Message);
                _logger.Debug(e.StackTrace);
                Environment.Exit((int)ErrorCodes.AuthenticationFailure);
            }
            catch (AuthenticationFailedException e)
            {
                _logger.Error("Error while trying to authenticate: "+e.Message);
                _logger.Debug(e.StackTrace);
                Environment.Exit((int)ErrorCodes.AuthenticationFailure);
            }
            catch (Exception e)
            {
                _logger.Error("Scan failed: "+e.Message);
                _logger.Debug(e.StackTrace);
                Environment.Exit((int)ErrorCodes.InternalError);
            }
        }

        private static void PrintRiskReportWarnings(IReadOnlyCollection<RiskReportWarningDto> riskReportWarnings)
        {
            if (riskReportWarnings.None())
            {
                return;
            }
            
            foreach (var riskReportWarning in riskReportWarnings)
            {
                // Each warning is logged once, with a structured object holding its code and
                // affected files.
                _logger.Warning($"Scan warning: {riskReportWarning.WarningCode}", null,
                    new { riskReportWarning.WarningCode, riskReportWarning.AffectedFiles });
            }
        }

        private static void PrintScanSummary(ScaAppResult result)
        {
            var riskReportSummary = result.RiskReportSummary;

            // The summary is written straight to the console, not through the logger, so it still
            // appears when quiet mode turns off the logger's stdout.
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("################### Scan Summary ###################");
            Console.WriteLine(
                $" Dependencies Found :\t\t\t{riskReportSummary.TotalPackages} (from which {riskReportSummary.DirectPackages} are direct)");
            Console.WriteLine();
            Console.WriteLine(
                $"High severity vulnerabilities:\t\t{riskReportSummary.HighVulnerabilityCount}");
            Console.WriteLine(
                $"Medium severity vulnerabilities:\t{ riskReportSummary.MediumVulnerabilityCount}");
            Console.WriteLine(
                $"Low severity vulnerabilities:\t\t{ riskReportSummary.LowVulnerabilityCount}");
            Console.WriteLine("###########################################################");

            // The report link is printed only when the URL has non-whitespace content.
            if (result.RiskReportUrl.IsNullOrWhitespace() == false)
            {
                Console.WriteLine("Full report available at: " + result.RiskReportUrl);
            }
        }


        private static AccessControlCredentials CreateAccessControlCredentials(
            ScaResolverConfiguration opts)
        {
            return new AccessControlCredentials(opts.Username, opts.Password, opts.Account);
        }

        private static ILifetimeScope CreateContainer(IScaAppClientConfiguration scaAppClientConfiguration)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ScaAppClientRegistrar(scaAppClientConfiguration));
            builder.RegisterModule<SourceResolverRegistrar>();
            // SourceResolver is shared as a single instance, while ScaAppClient and ScanExecutor
            // use Autofac's default of a new instance on each resolve.
            builder.RegisterType<SourceResolver.SourceResolver>().As<ISourceResolver>().SingleInstance();
            builder.RegisterType<ScaAppClient.ScaAppClient>().As<IScaAppClient>();
            builder.RegisterType<ScanExecutor>();

            return builder.Build();
        }

        private static void InitLogger(ScaResolverConfiguration opts)
        {
            // The Serilog level is passed by name, so LogEventLevel.Information becomes
            // "Information". Quiet mode only disables stdout; logging to LogsDirectory stays
            // configured.
            LogManager.Initialize(new ExtendedLoggerFactory (
                new CustomLoggerConfiguration
                {
                    Pretty = true, LogFileLocation = opts.LogsDirectory, EnableStdout = !opts.Quiet, LogEventLevel = opts.LogLevel.ToString()
                }
            ));
            _logger = LogManager.GetCurrentClassLogger();

        }
    }
}
