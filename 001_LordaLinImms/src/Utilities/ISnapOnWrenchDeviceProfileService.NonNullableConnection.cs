/*
 * Declares profile reads for the wrench behind an expected connection snapshot, including a
 * refresh variant. It also offers cached lookups of device information by address and of unit
 * precision by connection and an optional serial.
 */
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public interface ISnapOnWrenchDeviceProfileService
{
    Task<SnapOnWrenchConnectionProfileReadResult> GetProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default);

    Task<SnapOnWrenchConnectionProfileReadResult> RefreshProfileAsync(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        CancellationToken ct = default);

    BteCachedDeviceInformation? GetCachedDeviceInformation(string address);

    SnapOnWrenchUnitPrecision? GetCachedUnitPrecision(
        SnapOnWrenchTaskConnectionSnapshot expectedConnection,
        string? expectedSerialNumber);
}
