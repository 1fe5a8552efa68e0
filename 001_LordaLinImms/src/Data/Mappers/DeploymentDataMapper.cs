/*
 * Converts deployment data between DTO and entity. The class code part goes through
 * DataComponentMapper, Category, Comment and Date are copied directly, and the SR and WT
 * references are mapped through IMapper. A DeploymentHistory holds two of these, one for install
 * and one for uninstall.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeploymentDataMapper
{
    internal static LordaLin.Imms.Data.Entities.DeploymentData Map(LordaLin.Imms.Client.DeploymentData_DTO input, LordaLin.Imms.Data.Entities.DeploymentData output, LordaLin.Imms.Data.IMapper mapper)
    {
        // The base step here is DataComponentMapper, not DataEntityMapper as in
        // DeletedEntityMapper. The entity is passed as DataComponent and the DTO as IClassCode.
        LordaLin.Imms.Data.Mappers.DataComponentMapper.Map((LordaLin.Imms.Client.IClassCode)input, (DataComponent)output, mapper);
        output.Category = input.Category;
        output.Comment = input.Comment;
        output.Date = input.Date;
        output.Sr = mapper.Map<LordaLin.Imms.Data.Entities.SR>(input.Sr);
        output.Wt = mapper.Map<LordaLin.Imms.Data.Entities.WT>(input.Wt);
        return output;
    }

    internal static LordaLin.Imms.Client.DeploymentData_DTO Map(LordaLin.Imms.Data.Entities.DeploymentData input, LordaLin.Imms.Client.DeploymentData_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.DataComponentMapper.Map((DataComponent)input, (LordaLin.Imms.Client.IClassCode)output, mapper);
        output.Category = input.Category;
        output.Comment = input.Comment;
        output.Date = input.Date;
        output.Sr = mapper.Map<LordaLin.Imms.Client.SR_DTO>(input.Sr);
        output.Wt = mapper.Map<LordaLin.Imms.Client.WT_DTO>(input.Wt);
        return output;
    }
}
