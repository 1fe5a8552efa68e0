using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Supplies cached BTE identity and computed torque-range data for the current wrench connection.
/// </summary>
public interface ISnapOnWrenchDeviceProfileService
{
    // Complete, validated profile for the exact connection; a fresh cache entry may satisfy it.
    Task<SnapOnWrenchConnectionProfileReadResult> GetProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot? expectedConnection,
        CancellationToken ct = default
    );

    // Always reads the current device information and updates the cache.
    Task<SnapOnWrenchConnectionProfileReadResult> RefreshProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot? expectedConnection,
        CancellationToken ct = default
    );

    // Non-blocking read of the cached serial, model and torque range for an address; returns null
    // when no valid entry is cached, without starting a BTE read.
    LordaLin.Imms.Models.BteCachedDeviceInformation? GetCachedDeviceInformation(string? address);

    // Non-blocking unit/precision-only read. Requires the expected connection to be the current
    // connected one and a fresh cache entry whose serial matches the non-blank expected serial,
    // ignoring case; a blank serial is never a wildcard.
    SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(SnapOnWrenchTaskConnectionSnapshot? expectedConnection, string? expectedSerialNumber);
}
