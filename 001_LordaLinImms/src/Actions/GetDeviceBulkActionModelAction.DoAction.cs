/*
 * Builds the data for a bulk device action: the attribute rules for the chosen device types, the
 * transitions for the chosen state machines, and the open maintenance tasks on the chosen devices.
 * DoAction first validates Data, then runs the three loaders one after another and packs their
 * lists into a new DeviceBulkActionModel. Each loader opens its own context and stores its result
 * in the session cache under a key built from its inputs. Ids and names are sent to the database
 * in chunks, and the results are merged in memory.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions;

public sealed partial class GetDeviceBulkActionModelAction(ILogger<GetDeviceBulkActionModelAction> logger,
    IDbContextFactory<ImmsDbContext> dbContextFactory,
    ISessionCache sessionCache,
    IServiceProvider serviceProvider)
    : BaseAction(logger, dbContextFactory, sessionCache, serviceProvider), IDataAction<DeviceBulkActionModel> {
    private async Task<List<DeviceTypeAttribute>> GetDeviceTypeAttributesAsync(ICollection<long> typeIds, CancellationToken ct) {
        using var dc = dbFactory.CreateDbContext();
        // The key joins ids in the order given, so the same ids in a different order get a
        // separate cache entry.
        return await sessionCache.GetOrCreateAsync($"get-bulk-type-attributes:{string.Join(',', typeIds)}", async entry => {
            entry.WithProlongedExpiration();
            var attributes = new List<DeviceTypeAttribute>();
            foreach (var typeIdChunk in SqliteParameterChunker.Chunk(typeIds, 0)) {
                ct.ThrowIfCancellationRequested();
                attributes.AddRange(await dc.Set<DeviceTypeAttribute>()
                    .Include(it => it.Attribute)
                    .Include(it => it.ConditionChoice)
                    .ThenInclude(it => it!.Conditions)
                    .Where(it => typeIdChunk.Contains(it.DeviceTypeId))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }
            // Grab all condition choices for attributes that have conditions and validators
            var attributeNames = attributes.Select(it => it.Attribute.Name).ToList();
            // Only attributes validated as RequiredWhenOtherCondition add the attribute names of
            // their condition choice's conditions, so those choices are loaded by the next query
            // too.
            var conditionNames = attributes.Where(it => it.Validation == DeviceTypeAttributeValidation.RequiredWhenOtherCondition)
                .SelectMany(it => it.ConditionChoice!.Conditions)
                .Select(it => it.Attribute.Name)
                .ToList();
            // The two name lists are joined without removing duplicates, so a name in both lists
            // is sent twice in the query.
            foreach (var nameChunk in SqliteParameterChunker.Chunk(attributeNames.Concat(conditionNames))) {
                ct.ThrowIfCancellationRequested();
                var choices = await dc.Set<DeviceAttributeConditionChoice>()
                    .Include(it => it.Condition)
                    .ThenInclude(it => it.Attribute)
                    .Include(it => it.Conditions)
                    .ThenInclude(it => it.Attribute)
                    .Where(it => nameChunk.Contains(it.Condition.Attribute.Name))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct);
                foreach (var choice in choices) {
                    // A choice attaches only to the attribute with the same device type and the
                    // condition's attribute id. If several choices match one attribute, the last
                    // one read replaces the one loaded by the Include.
                    var foundAttribute = attributes.Find(it => it.DeviceTypeId == choice.DeviceTypeId && it.AttributeId == choice.Condition.AttributeId);
                    if (foundAttribute is null) continue;
                    foundAttribute.ConditionChoice = choice;
                }
            }
            return attributes;
        }).ConfigureAwait(false);
    }

    private async Task<List<PMTask>> GetPMTasksAsync(IEnumerable<long> deviceIds, ICollection<string> transitionNames, CancellationToken ct) {
        using var dc = dbFactory.CreateDbContext();
        // Transition names are joined with the unit separator rather than a comma, so a comma
        // inside a name can't merge two key parts.
        return await sessionCache.GetOrCreateAsync($"get-bulk-pm-tasks:{string.Join(',', deviceIds)}:{string.Join('\u001f', transitionNames)}", async entry => {
            entry.WithProlongedExpiration();
            var tasks = new List<PMTask>();
            var idSet = new HashSet<long>();
            var innerChunks = SqliteParameterChunker.Chunk(transitionNames, 0).ToList();
            // Both lists go into one query, so each chunking call is given the size of the other
            // list's chunk. With no transition names this size is 0.
            var outerChunkSize = innerChunks.Count == 0 ? 0 : innerChunks.Max(it => it.Count);
            foreach (var deviceIdChunk in SqliteParameterChunker.Chunk(DeviceIds, outerChunkSize)) {
                foreach (var nameChunk in SqliteParameterChunker.Chunk(transitionNames, deviceIdChunk.Count)) {
                    ct.ThrowIfCancellationRequested();
                    foreach (var task in await dc.Set<PMTask>().Include(it => it.Form.Categories).ThenInclude(it => it.Category)
                        .Where(it => it.DeviceId.HasValue
                            && deviceIdChunk.Contains(it.DeviceId.Value)
                            && it.Form.Categories.Any(categoryLink => nameChunk.Contains(categoryLink.Category.Name)))
                        .GetOpenTasks()
                        .AsNoTrackingWithIdentityResolution()
                        .ToListAsync(ct)) {
                        // One task can match names from several name chunks. If its categories are
                        // named A and B and these fall in different chunks, it is returned twice,
                        // and idSet keeps only the first copy.
                        if (idSet.Add(task.Id)) tasks.Add(task);
                    }
                }
            }
            return tasks;
        }).ConfigureAwait(false);
    }

    private async Task<List<DeviceMachineTransition>> GetMachineTransitionsAsync(ICollection<long> machineIds, CancellationToken ct) {
        using var dc = dbFactory.CreateDbContext();
        return await sessionCache.GetOrCreateAsync($"get-bulk-transitions:{string.Join(',', machineIds)}", async entry => {
            entry.WithProlongedExpiration();
            var transitions = new List<DeviceMachineTransition>();
            foreach (var machineIdChunk in SqliteParameterChunker.Chunk(machineIds, 0)) {
                ct.ThrowIfCancellationRequested();
                // Transitions that are disabled, marked Undo, have no source, or have no machine
                // id are left out.
                transitions.AddRange(await dc.Set<DeviceMachineTransition>()
                     .Include(it => it.Source.Logicals)
                     .Include(it => it.Target.Logicals)
                     .Include(it => it.Target.Reasons)
                    .Include(it => it.Permission)
                    .Where(it => !it.Disabled
                        && !it.Undo
                        && it.Source != null
                        && it.MachineId.HasValue
                        && machineIdChunk.Contains(it.MachineId.Value))
                    .AsNoTrackingWithIdentityResolution()
                    .ToListAsync(ct));
            }
            return transitions;
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Must be set before DoAction is called, since the validator and every loader read it.
    /// </summary>
    public DeviceBulkActionModel Data { get; init; } = null!;

    public async ValueTask<Result<DeviceBulkActionModel>> DoAction(CancellationToken ct) {
        // A failed validation returns early, so no database query or cache entry is made for
        // invalid input.
        var validationResult = await new DeviceBulkActionModelValidator().ValidateAsync(Data, ct).ConfigureAwait(false);
        if (!validationResult.IsValid) {
            return Result.ValidationError(validationResult);
        }
        try {
            // The loaders run one at a time, and each uses its own context, which is disposed when
            // it returns.
            var attributes = await GetDeviceTypeAttributesAsync(Data.DeviceTypeIds, ct).ConfigureAwait(false);
            var transitions = await GetMachineTransitionsAsync(Data.DeviceStateMachineIds, ct).ConfigureAwait(false);
            var tasks = await GetPMTasksAsync(Data.DeviceIds, Data.TransitionNames, ct).ConfigureAwait(false);
            return new DeviceBulkActionModel(attributes, transitions, tasks);
        }
        catch (Exception ex) {
            // Any exception from the loaders, including cancellation, is reported and then
            // returned as a failed Result instead of being thrown.
            ex.DebugCaptureAsSentryError();
            return ex;
        }
    }
}
