/*
 * Copies the fields shared by every work-form revision kind between entity and DTO, and is the
 * base step the native, PDF and PowerDB revision mappers call before adding their own fields.
 * Identity fields come first from EntityWithIdMapper. The scalar fields are then copied directly,
 * while the parent form and the sections are converted through IMapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormRevisionMapper
{
    internal static WorkFormRevision Map(WorkFormRevision_DTO input, WorkFormRevision output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId_DTO) input, (EntityWithId) output, mapper);
        output.AllowsBulkComplete     = input.AllowsBulkComplete;
        // The entity spells this name AllowsFieldSrCreation and the DTO spells it
        // AllowsFieldSRCreation, so renaming either side means updating both overloads.
        output.AllowsFieldSrCreation  = input.AllowsFieldSRCreation;
        output.Comment                = input.Comment;
        output.Estimate               = input.Estimate;
        output.Form                   = mapper.Map<WorkForm>(input.Form);
        output.RequiresFormResult     = input.RequiresFormResult;
        output.Revision               = input.Revision;
        output.Sealed                 = input.Sealed;
        // Null sections stay null; otherwise each section is converted and gathered into an
        // observable hash set, whereas the reverse overload builds an array.
        output.Sections               = input.Sections              ?.Map<WorkFormSection>(mapper).ToObservableHashSet();
        output.Updated                = input.Updated;
        return output;
    }

    internal static WorkFormRevision_DTO Map(WorkFormRevision input, WorkFormRevision_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map((EntityWithId) input, (EntityWithId_DTO) output, mapper);
        output.AllowsBulkComplete     = input.AllowsBulkComplete;
        output.AllowsFieldSRCreation  = input.AllowsFieldSrCreation;
        output.Comment                = input.Comment;
        output.Estimate               = input.Estimate;
        output.Form                   = mapper.Map<WorkForm_DTO>(input.Form);
        output.RequiresFormResult     = input.RequiresFormResult;
        output.Revision               = input.Revision;
        output.Sealed                 = input.Sealed;
        output.Sections               = input.Sections              ?.Map<WorkFormSection_DTO>(mapper).ToArray();
        output.Updated                = input.Updated;
        return output;
    }
}
