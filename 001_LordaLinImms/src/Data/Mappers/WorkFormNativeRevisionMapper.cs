/*
 * Converts native work-form revisions between entity and DTO by handing the whole job to
 * WorkFormRevisionMapper, which copies no further fields here. Each overload fills the output it
 * receives and returns that same instance.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WorkFormNativeRevisionMapper
{
    internal static WorkFormNativeRevision Map(WorkFormNativeRevision_DTO input, WorkFormNativeRevision output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision_DTO) input, (WorkFormRevision) output, mapper);
        return output;
    }

    internal static WorkFormNativeRevision_DTO Map(WorkFormNativeRevision input, WorkFormNativeRevision_DTO output, IMapper mapper)
    {
        WorkFormRevisionMapper.Map((WorkFormRevision) input, (WorkFormRevision_DTO) output, mapper);
        return output;
    }
}
