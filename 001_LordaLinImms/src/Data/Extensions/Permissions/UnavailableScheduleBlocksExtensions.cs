using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Extensions.Permissions;

/// <summary>
/// Provides extension methods for determining permissions on unavailable schedule block for a user.
/// </summary>
public static class UnavailableScheduleBlocksExtensions
{
    /// <summary>
    /// Determines whether the specified user has permission to read profile on unavailable schedule block entities.
    /// </summary>
    /// <param name="user">The user to check the permission for.</param>
    /// <returns>
    /// True if the user has permission to read profile on unavailable schedule block entities; otherwise, false.
    /// </returns>
    public static bool CanReadUnavailableScheduleBlocksProfile(this User user)
    {
        // The check asks only for Read mode on the UnavailableScheduleBlock permission type; the
        // method name mentions profile, but no separate profile permission is consulted here.
        return user.HasPermission(PermissionTypes.UnavailableScheduleBlock, PermissionMode.Read);
    }
}
