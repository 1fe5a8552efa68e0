/*
 * Converts PowerDB work-form revisions between entity and DTO. WorkFormRevisionMapper copies the
 * shared revision fields, then the PowerDbGuid value is copied unchanged. Each overload fills the
 * output it is given and returns that same instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormPowerDBRevisionMapper
{
    internal static WorkFormPowerDBRevision Map(WorkFormPowerDBRevision_DTO input, WorkFormPowerDBRevision output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision_DTO) input, (WorkFormRevision) output, mapper);
        output.PowerDbGuid            = input.PowerDbGuid;
        return output;
    }

    internal static WorkFormPowerDBRevision_DTO Map(WorkFormPowerDBRevision input, WorkFormPowerDBRevision_DTO output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision) input, (WorkFormRevision_DTO) output, mapper);
        output.PowerDbGuid            = input.PowerDbGuid;
        return output;
    }
}
