/*
 * Copies job state between JobState_DTO and the JobState entity in both directions, field by
 * field, into an object the caller supplies, and returns that object. Each overload first lets
 * EntityWithIdMapper copy the shared id-level fields and then assigns the job's own fields. The
 * two user fields are converted through the passed IMapper, while the flags, timestamps, counts,
 * status and Messages are assigned directly. The using alias pins JobState to the entity type for
 * both overloads.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using JobState = LordaLin.Imms.Data.Entities.JobState;

namespace LordaLin.Imms.Data.Mappers;

internal static class JobStateMapper
{
    #region Methods
    /// <summary>
    /// Fills and returns the given output, so the caller decides whether a fresh or an existing
    /// entity receives the values.
    /// </summary>
    internal static JobState Map(JobState_DTO input, JobState output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attempt = input.Attempt;
        output.CancelRequested = input.CancelRequested;
        output.CancelRequestedAt = input.CancelRequestedAt;
        // Users go through the mapper because the DTO holds User_DTO values and the entity holds
        // User values.
        output.CancelRequestedBy = mapper.Map<User>(input.CancelRequestedBy);
        output.Completed = input.Completed;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User>(input.CreatedBy);
        output.LastUpdated = input.LastUpdated;
        output.Messages = input.Messages;
        output.ProcessedCount = input.ProcessedCount;
        output.Started = input.Started;
        output.Status = input.Status;
        output.Submitted = input.Submitted;
        output.Success = input.Success;
        return output;
    }
    # endregion

    #region Methods
    /// <summary>
    /// Mirror of the overload above, producing User_DTO values for CancelRequestedBy and CreatedBy.
    /// </summary>
    internal static JobState_DTO Map(JobState input, JobState_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Attempt = input.Attempt;
        output.CancelRequested = input.CancelRequested;
        output.CancelRequestedAt = input.CancelRequestedAt;
        output.CancelRequestedBy = mapper.Map<User_DTO>(input.CancelRequestedBy);
        output.Completed = input.Completed;
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
        output.LastUpdated = input.LastUpdated;
        output.Messages = input.Messages;
        output.ProcessedCount = input.ProcessedCount;
        output.Started = input.Started;
        output.Status = input.Status;
        output.Submitted = input.Submitted;
        output.Success = input.Success;
        return output;
    }
    # endregion
}
