using System;
using Peldera.Logging.Abstractions.Interfaces;

namespace Peldera.SourceResolver.Exceptions
{
    /// <summary>
    /// A package manager command failed; Status is the resolution status to report for the file.
    /// </summary>
    public sealed class PackageManagerException : Exception
    {
        public PackageManagerException(string message, DependencyResolverStatus status = DependencyResolverStatus.Failure, Exception innerException = null)
            : base(message, innerException)
        {
            Status = status;
        }

        public DependencyResolverStatus Status { get; }

        public void Log(IExtendedLogger logger)
        {
            logger.Warning(Message, InnerException, new { Status });
        }
    }
}
