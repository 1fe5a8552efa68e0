/*
 * Copies a benchmark time record between client DTO and entity form in both directions. Each
 * method runs EntityWithIdMapper on the same output first, then assigns the timing, milestone,
 * notification and status fields one to one. The only nested object is Sr, which is converted
 * through the mapper into the target side's type. Both methods copy the same fields in the same
 * order, so a field added on one side must be added to both.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BenchmarkTimeMapper {
    internal static Entities.BenchmarkTime Map(Client.BenchmarkTime_DTO input, Entities.BenchmarkTime output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.AtRiskNotified = input.AtRiskNotified;
        output.CalendarMilestone = input.CalendarMilestone;
        output.Compliance = input.Compliance;
        output.Milestone = input.Milestone;
        output.MilestoneDate = input.MilestoneDate;
        output.NetCalendarTime = input.NetCalendarTime;
        output.NetWorkTime = input.NetWorkTime;
        output.PastDueNotified = input.PastDueNotified;
        // Sr is the only reference here that goes through the mapper; every other field is copied
        // as a value.
        output.Sr = mapper.Map<Entities.SR>(input.Sr);
        output.Status = input.Status;
        output.TargetDate = input.TargetDate;
        output.TimerFirstStart = input.TimerFirstStart;
        output.TimerStart = input.TimerStart;
        output.TotalCalendarTime = input.TotalCalendarTime;
        output.TotalWorkTime = input.TotalWorkTime;
        output.Type = input.Type;
        // Uuid is copied verbatim rather than generated, so a round trip through both methods
        // keeps it unchanged.
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Client.BenchmarkTime_DTO Map(Entities.BenchmarkTime input, Client.BenchmarkTime_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.AtRiskNotified = input.AtRiskNotified;
        output.CalendarMilestone = input.CalendarMilestone;
        output.Compliance = input.Compliance;
        output.Milestone = input.Milestone;
        output.MilestoneDate = input.MilestoneDate;
        output.NetCalendarTime = input.NetCalendarTime;
        output.NetWorkTime = input.NetWorkTime;
        output.PastDueNotified = input.PastDueNotified;
        // Converting Sr yields an SR_DTO, while every other field is assigned directly.
        output.Sr = mapper.Map<Client.SR_DTO>(input.Sr);
        output.Status = input.Status;
        output.TargetDate = input.TargetDate;
        output.TimerFirstStart = input.TimerFirstStart;
        output.TimerStart = input.TimerStart;
        output.TotalCalendarTime = input.TotalCalendarTime;
        output.TotalWorkTime = input.TotalWorkTime;
        output.Type = input.Type;
        output.Uuid = input.Uuid;

        return output;
    }
}
