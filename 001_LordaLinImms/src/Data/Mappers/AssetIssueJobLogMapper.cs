/*
 * Maps an asset issue job log, a set of counters and settings for one job run, between DTO and
 * entity form. Both overloads start with EntityWithIdMapper for the base members, then copy each
 * counter, timing value, name, state and range bound by assignment. Entities is the only member
 * that passes through the IMapper, and it is converted item by item.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetIssueJobLogMapper
{
    internal static AssetIssueJobLog Map(AssetIssueJobLog_DTO input, AssetIssueJobLog output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetCountUnique = input.AssetCountUnique;
        output.AssetIssueCreatedCount = input.AssetIssueCreatedCount;
        output.AssetIssueDeletedCount = input.AssetIssueDeletedCount;
        output.AssetModelCountUnique = input.AssetModelCountUnique;
        output.AssetModelManufacturerCountUnique = input.AssetModelManufacturerCountUnique;
        output.AssetOwnerCountUnique = input.AssetOwnerCountUnique;
        output.AssetTypeCountUnique = input.AssetTypeCountUnique;
        output.Description = input.Description;
        output.DeviceCountUnique = input.DeviceCountUnique;
        output.DeviceIssueCountTotal = input.DeviceIssueCountTotal;
        output.DeviceTypeCountUnique = input.DeviceTypeCountUnique;
        // ElapsedTimeMilliseconds is copied without any unit conversion, so both sides must hold
        // milliseconds.
        output.ElapsedTimeMilliseconds = input.ElapsedTimeMilliseconds;
        // Each attached entity row is converted on its own and collected into an
        // ObservableHashSet. A null Entities on the DTO leaves the entity's collection null, and
        // items equal under the set's comparer are kept once.
        output.Entities = input.Entities?.Map<AssetIssueJobLogEntity>(mapper).ToObservableHashSet();
        output.JobState = input.JobState;
        output.JobType = input.JobType;
        output.LocationCountUnique = input.LocationCountUnique;
        output.Name = input.Name;
        output.ProblemCauseCountUnique = input.ProblemCauseCountUnique;
        // RangeStart and RangeEnd are copied as they are, and nothing here checks that the start
        // comes before the end.
        output.RangeEnd = input.RangeEnd;
        output.RangeStart = input.RangeStart;
        output.ResolutionCountUnique = input.ResolutionCountUnique;
        output.SrContractCountUnique = input.SrContractCountUnique;
        output.SrCountIssues = input.SrCountIssues;
        output.SrCountTotal = input.SrCountTotal;
        output.SymptomCountUnique = input.SymptomCountUnique;
        return output;
    }
    /// <summary>
    /// In the reverse direction the same members are copied back. The entity's Entities set becomes
    /// an array, or stays null when the entity has none.
    /// </summary>
    internal static AssetIssueJobLog_DTO Map(AssetIssueJobLog input, AssetIssueJobLog_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.AssetCountUnique = input.AssetCountUnique;
        output.AssetIssueCreatedCount = input.AssetIssueCreatedCount;
        output.AssetIssueDeletedCount = input.AssetIssueDeletedCount;
        output.AssetModelCountUnique = input.AssetModelCountUnique;
        output.AssetModelManufacturerCountUnique = input.AssetModelManufacturerCountUnique;
        output.AssetOwnerCountUnique = input.AssetOwnerCountUnique;
        output.AssetTypeCountUnique = input.AssetTypeCountUnique;
        output.Description = input.Description;
        output.DeviceCountUnique = input.DeviceCountUnique;
        output.DeviceIssueCountTotal = input.DeviceIssueCountTotal;
        output.DeviceTypeCountUnique = input.DeviceTypeCountUnique;
        output.ElapsedTimeMilliseconds = input.ElapsedTimeMilliseconds;
        // Array order follows the set's enumeration order, which a hash set does not define.
        output.Entities = input.Entities?.Map<AssetIssueJobLogEntity_DTO>(mapper).ToArray();
        output.JobState = input.JobState;
        output.JobType = input.JobType;
        output.LocationCountUnique = input.LocationCountUnique;
        output.Name = input.Name;
        output.ProblemCauseCountUnique = input.ProblemCauseCountUnique;
        output.RangeEnd = input.RangeEnd;
        output.RangeStart = input.RangeStart;
        output.ResolutionCountUnique = input.ResolutionCountUnique;
        output.SrContractCountUnique = input.SrContractCountUnique;
        output.SrCountIssues = input.SrCountIssues;
        output.SrCountTotal = input.SrCountTotal;
        output.SymptomCountUnique = input.SymptomCountUnique;
        return output;
    }
}
