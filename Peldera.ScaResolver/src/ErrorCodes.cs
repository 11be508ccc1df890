/*
 * Named numeric codes for authentication, internal, parsing and threshold failures.
 */
namespace Peldera.ScaResolver
{
    public enum ErrorCodes
    {
        AuthenticationFailure = 3,
        InternalError = 4,
        ParsingError = 5,
        ExceededVulnerabilitySeverityThreshold = 6,
    }
}
