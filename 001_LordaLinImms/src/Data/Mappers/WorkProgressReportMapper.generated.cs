/*
 * Converts a WorkProgressReport entity to and from WorkProgressReport_DTO. Each direction first
 * fills the id-bearing base members, then copies the hour, task-count, percentage and timestamp
 * values unchanged. References to users, the device and the device state go through mapper. No
 * value is recalculated here, so figures such as CompletedPercent or HoursRemaining arrive exactly
 * as the source holds them.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WorkProgressReportMapper
    {
        internal static WorkProgressReport Map(WorkProgressReport_DTO input, WorkProgressReport output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            // These counts and hour values are copied verbatim. For example, a source with
            // AllTasks 10 and CompletedTasks 4 keeps those numbers, and whatever CompletedPercent
            // it carries is not checked against them.
            output.ActualHours = input.ActualHours;
            output.AllTasks = input.AllTasks;
            output.CompletedPercent = input.CompletedPercent;
            output.CompletedTasks = input.CompletedTasks;
            output.Created = input.Created;
            // CreatedBy and UpdatedBy are mapped by separate mapper calls, even when the source
            // holds the same user in both.
            output.CreatedBy = mapper.Map<User>(input.CreatedBy);
            output.Device = mapper.Map<Device>(input.Device);
            output.HoursEstimate = input.HoursEstimate;
            output.HoursRemaining = input.HoursRemaining;
            // Issues is assigned directly rather than through mapper, so it has the same type on
            // both sides.
            output.Issues = input.Issues;
            output.State = mapper.Map<DeviceState>(input.State);
            output.StateCompletion = input.StateCompletion;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User>(input.UpdatedBy);

            return output;
        }

        internal static WorkProgressReport_DTO Map(WorkProgressReport input, WorkProgressReport_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            // This mirrors the entity direction member for member. Only the nested targets change
            // to their _DTO types.
            output.ActualHours = input.ActualHours;
            output.AllTasks = input.AllTasks;
            output.CompletedPercent = input.CompletedPercent;
            output.CompletedTasks = input.CompletedTasks;
            output.Created = input.Created;
            output.CreatedBy = mapper.Map<User_DTO>(input.CreatedBy);
            output.Device = mapper.Map<Device_DTO>(input.Device);
            output.HoursEstimate = input.HoursEstimate;
            output.HoursRemaining = input.HoursRemaining;
            output.Issues = input.Issues;
            output.State = mapper.Map<DeviceState_DTO>(input.State);
            output.StateCompletion = input.StateCompletion;
            output.Updated = input.Updated;
            output.UpdatedBy = mapper.Map<User_DTO>(input.UpdatedBy);

            return output;
        }
    }
}
