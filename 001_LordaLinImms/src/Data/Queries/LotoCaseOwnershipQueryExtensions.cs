namespace LordaLin.Imms.Data.Queries;

public static partial class LotoCaseOwnershipQueryExtensions
{
    /// <summary>
    /// Gets SR identifiers assigned to the specified user.
    /// </summary>
    public static IQueryable<long> GetAssignedSrIdsForUserId(
        this DataContext dc,
        long userId)
    {
        // Rows with no SR are dropped, so the unwrapped value never throws. The result stays an
        // IQueryable and is meant to be composed into a larger query.
        return
            dc.Set<SRAssignee>()
            .Where(assignee => assignee.UserId == userId &&
                assignee.SrId.HasValue)
            .Select(assignee => assignee.SrId!.Value);
    }

    /// <summary>
    /// Gets SR identifiers assigned to the user with the specified sync identifier.
    /// </summary>
    public static IQueryable<long> GetAssignedSrIdsForUserSyncId(
        this DataContext dc,
        long userSyncId)
    {
        // This matches on the user's sync identifier through the User navigation, which translates
        // to a join instead of a direct column compare.
        return
            dc.Set<SRAssignee>()
            .Where(assignee => assignee.User.SyncId == userSyncId &&
                assignee.SrId.HasValue)
            .Select(assignee => assignee.SrId!.Value);
    }

    /// <summary>
    /// Gets SR identifiers the user owns for LOTO My Cases: those assigned to the user, and with
    /// <see cref="LotoMyCaseOwnershipMode.CreatedAssignedOrWatched"/> also those the user created.
    /// The local database keeps no watch rows, so watched cases count only once assigned or created.
    /// </summary>
    public static IQueryable<long> GetLotoMySrIdsForUserId(
        this DataContext dc,
        long userId,
        LotoMyCaseOwnershipMode ownershipMode)
    {
        var assigned = dc.GetAssignedSrIdsForUserId(userId);
        return ownershipMode.IncludesCreatedOrWatchedCases()
            ? assigned.Union(dc.Set<SR>().Where(sr => sr.CreatedById == userId).Select(sr => sr.Id))
            : assigned;
    }

    /// <summary>
    /// Filters case-list models for LOTO My-only ownership.
    /// </summary>
    public static IQueryable<T> WhereLotoMyOwnershipMatches<T>(
        this IQueryable<T> query,
        DataContext dc,
        long userId,
        LotoMyCaseOwnershipMode ownershipMode)
        where T : CaseListQueryModel
    {
        // The SR subquery is built inside the predicate, so it is translated into SQL as a nested
        // query per model row instead of being loaded into memory first.
        return
            query.Where(model =>
                GetLotoMySrIdsForUserId(dc, userId, ownershipMode)
                    .Contains(model.SrId));
    }
}
