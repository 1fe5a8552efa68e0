/*
 * Holds one allowed host and port: the host is trimmed, stripped of trailing dots and lowercased,
 * and a missing port becomes 443 and must lie in 1 to 65535.
 */
namespace LordaLin.Imms.Utilities.RemoteDrawings;

public sealed record RemoteDrawingAllowedHost
{
    public RemoteDrawingAllowedHost(
        string host,
        int? port)
    {
        Host = NormalizeHost(host);
        Port = port ?? 443;

        if (Port is < 1 or > 65_535)
            throw new ArgumentOutOfRangeException(
                nameof(port),
                AppResources.PortMustBeBetween1And65535);
    }

    public string Host { get; }

    public int? Port { get; }

    private static string NormalizeHost(string host)
    {
        if (string.IsNullOrWhiteSpace(host))
            throw new ArgumentException(
                AppResources.HostIsRequired,
                nameof(host));

        // For example " Host.Local.. " becomes "host.local".
        return host.Trim().TrimEnd('.').ToLowerInvariant();
    }
}
