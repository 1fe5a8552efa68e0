/*
 * Shared plumbing for actions run on behalf of one user. UserId is passed as a sync id both to the
 * user lookup and to the custom-field check, and the two log helpers bracket a run with start and
 * elapsed-time messages named after the concrete subclass.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;


namespace LordaLin.Imms.Actions;

public abstract class BaseAction
{
    public long UserId { get; set; }

    protected Task<User> GetUserAsync(DbContext dc, CancellationToken ct) =>
        Data.Queries.UserQueries.GetUserForSyncIdAsync(dc, UserId, ct);

    protected void LogActionStart(ILogger logger) =>
        logger.LogInformation("Executing {TypeName} ...", GetType().Name);

    protected void LogActionCompletion(ILogger logger, long startTimestamp) =>
        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}",
            GetType().Name, StopwatchUtils.GetElapsedTime(startTimestamp));

    /// <summary>
    /// Runs GetEntityCustomFieldsAction for this entity, user and transition, and returns true when
    /// any required custom field is still empty or any field is restricted.
    /// </summary>
    protected async Task<bool> HasEntityEmptyRequiredOrRestrictedFieldsAsync<TEntity>(
        DataContext dc, TEntity entity, MachineTransition transition, IFileManager fileManager, CancellationToken ct)
        where TEntity : ICustomFieldsEntity
    {
        var getEntityCustomFieldsAction = new GetEntityCustomFieldsAction<TEntity>()
        {
            Entity = entity,
            UserSyncId = UserId,
            Transition = transition,
            FileManager = fileManager
        };
        var customFieldsModel = await getEntityCustomFieldsAction.Execute(dc, ct);
        return customFieldsModel.HasEmptyRequiredFields || customFieldsModel.HasRestrictedFields;
    }
}
