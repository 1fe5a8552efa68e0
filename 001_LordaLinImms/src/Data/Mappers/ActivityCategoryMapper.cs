/*
 * Copies every activity-category field between the entity and its client DTO, in both directions.
 * Each overload first hands the shared identity fields to EntityWithIdMapper, then assigns the
 * scalar properties one by one, and fills and returns the output object the caller supplied.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ActivityCategoryMapper
{
    internal static ActivityCategory Map(ActivityCategory_DTO input, ActivityCategory output, IMapper mapper)
    {
        // Runs before the field copies. This mapper maps no nested objects, so the IMapper
        // argument is only passed on to the base mapper.
        EntityWithIdMapper.Map(input, output, mapper);

        output.Billable = input.Billable;
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Type = input.Type;
        output.WithoutSRWT = input.WithoutSRWT;
        output.Billable = input.Billable;
        return output;
    }

    internal static ActivityCategory_DTO Map(ActivityCategory input, ActivityCategory_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Billable = input.Billable;
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Type = input.Type;
        output.WithoutSRWT = input.WithoutSRWT;
        output.Billable = input.Billable;
        return output;
    }
}
