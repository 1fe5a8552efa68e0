/*
 * Converts an activity between its entity and client DTO forms. Scalar fields are copied directly.
 * Each nested reference (assignee, billable labor, category, contract, SR, task, update, WT) goes
 * through the shared IMapper, so the mapper for its own type runs. In the DTO-to-entity direction
 * the Update reference gets special handling: it either reuses a parent update already being built
 * or is reduced to a reference before mapping. The entity-to-DTO direction maps every reference
 * plainly.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ActivityMapper
{
    internal static Activity Map(Activity_DTO input, Activity output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Assignee = mapper.Map<User>(input.Assignee);
        output.BillableLabor = mapper.Map<BillableLabor>(input.BillableLabor);
        output.Category = mapper.Map<ActivityCategory>(input.Category);
        output.Contract = mapper.Map<Contract>(input.Contract);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Duration = input.Duration;
        output.EndDate = input.EndDate;
        output.IntegrationError = input.IntegrationError;
        output.IntegrationResult = input.IntegrationResult;
        output.Mileage = input.Mileage;
        output.Sr = mapper.Map<SR>(input.Sr);
        output.StartDate = input.StartDate;
        output.Task = mapper.Map<ImmsTask>(input.Task);
        // When the DTO has no Update and the mapper context shows the parent output is an
        // ImmsEntityUpdate, that same parent instance is assigned. The activity then points back
        // at the update being built rather than at a new or null one.
        if (input.Update == null && mapper.Context.Parent?.Output is ImmsEntityUpdate immsEntityUpdateParent)
        {
            // Possibility exists of a parent model containing an Update property that is the source for this.Update.
            output.Update = immsEntityUpdateParent;
        }
        else
        {
            // DTO input altered to remove Activity object from nested ImmsEntityUpdate
            // as Activity is being mapped/created further up in the call stack.
            var updateModel = input.Update?.GetType() == typeof(ImmsEntityUpdate_DTO) ? input.Update.ToRefOnly(validateId: false) : input.Update;
            // Only a runtime type of exactly ImmsEntityUpdate_DTO is reduced with
            // ToRefOnly(validateId: false). A subtype, or null, is passed to IMapper unchanged.
            output.Update = mapper.Map<ImmsEntityUpdate>(updateModel);
        }
        output.Uuid = input.Uuid;
        output.Wt = mapper.Map<WT>(input.Wt);

        return output;
    }

    internal static Activity_DTO Map(Activity input, Activity_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Assignee = mapper.Map<User_DTO>(input.Assignee);
        output.BillableLabor = mapper.Map<BillableLabor_DTO>(input.BillableLabor);
        output.Category = mapper.Map<ActivityCategory_DTO>(input.Category);
        output.Contract = mapper.Map<Contract_DTO>(input.Contract);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.Duration = input.Duration;
        output.EndDate = input.EndDate;
        output.IntegrationError = input.IntegrationError;
        output.IntegrationResult = input.IntegrationResult;
        output.Mileage = input.Mileage;
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        output.StartDate = input.StartDate;
        output.Task = mapper.Map<ImmsTask_DTO>(input.Task);
        // No parent-context check is made in this direction. The update is always mapped through
        // IMapper as it stands.
        output.Update = mapper.Map<ImmsEntityUpdate_DTO>(input.Update);
        output.Uuid = input.Uuid;
        output.Wt = mapper.Map<WT_DTO>(input.Wt);

        return output;
    }
}
