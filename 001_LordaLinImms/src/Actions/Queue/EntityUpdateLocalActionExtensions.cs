/*
 * Decides whether an exception counts as a handled local update failure. It walks the
 * inner-exception chain until it finds an invalid-operation, EF Core update or database exception,
 * which all count as conflicts. An aggregate exception qualifies if any of its inner exceptions
 * does. Access-denied exceptions are handled too, but are not conflicts.
 */
using Microsoft.Data.Sqlite;

namespace LordaLin.Imms.Actions.Queue;

public static class EntityUpdateLocalActionExtensions
{
    public static bool IsLocalUpdateConflict(this Exception e)
    {
        while (true)
        {
            switch (e)
            {
                case null:
                    return false;
                case InvalidOperationException:
                case Microsoft.EntityFrameworkCore.DbUpdateException:
                case SqliteException:
                case System.Data.Common.DbException:
                    return true;
                case AggregateException aggregate:
                    return aggregate.InnerExceptions.Any(IsLocalUpdateConflict);
                default:
                    // The end of the chain without a match means the exception is not a conflict.
                    if (e.InnerException is null)
                        return false;

                    e = e.InnerException;
                    break;
            }
        }
    }

    public static bool IsHandledLocalUpdateFailure(this Exception e)
    {
        return e.IsLocalUpdateConflict() || e is UnauthorizedAccessException;
    }
}
