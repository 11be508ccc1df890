/*
 * Where a scan's input came from; sent by name when a scan is created.
 */
namespace Peldera.ScaAppClient
{
    public enum ScanOrigin
    {
        Zip,
        Github,
        Cli
    }
}
