namespace LordaLin.Imms.Models;

/// <summary>
/// Immutable snapshot of a device's identity and torque range, stamped with its last successful
/// read time.
/// </summary>
public sealed record BteCachedDeviceInformation(string? SerialNumber, string? ModelNumber, decimal? MinimumTorque, decimal? MaximumTorque, string? TorqueUnit, DateTimeOffset LastSuccessfulReadUtc)
{
}
