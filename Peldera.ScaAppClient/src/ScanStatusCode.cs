/*
 * Scan states. Failed and Done end status polling, while Scanning keeps it going.
 */
namespace Peldera.ScaAppClient
{
    public enum ScanStatusCode
    {
        Failed,
        Done,
        Scanning
    }
}
