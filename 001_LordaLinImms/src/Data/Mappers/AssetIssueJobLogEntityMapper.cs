/*
 * Maps an entity reference attached to an asset issue job log between DTO and entity form.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;
internal static class AssetIssueJobLogEntityMapper
{
    internal static AssetIssueJobLogEntity Map(AssetIssueJobLogEntity_DTO input, AssetIssueJobLogEntity output, IMapper mapper)
    {
        // DataEntityMapper fills the base members first. Entity and EntityType are then copied by
        // plain assignment, while the parent job log goes through the IMapper.
        DataEntityMapper.Map(input, output, mapper);
        output.AssetIssueJobLog = mapper.Map<AssetIssueJobLog>(input.AssetIssueJobLog);
        output.Entity = input.Entity;
        output.EntityType = input.EntityType;
        return output;
    }
    internal static AssetIssueJobLogEntity_DTO Map(AssetIssueJobLogEntity input, AssetIssueJobLogEntity_DTO output, IMapper mapper)
    {
        DataEntityMapper.Map(input, output, mapper);
        output.AssetIssueJobLog = mapper.Map<AssetIssueJobLog_DTO>(input.AssetIssueJobLog);
        output.Entity = input.Entity;
        output.EntityType = input.EntityType;
        return output;
    }
}
