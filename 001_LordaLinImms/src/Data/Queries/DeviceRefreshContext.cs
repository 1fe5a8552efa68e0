/*
 * Carries a device's id, optional sync id and name together.
 */
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

public sealed record DeviceRefreshContext(
    long Id,
    long? SyncId,
    string Name);
