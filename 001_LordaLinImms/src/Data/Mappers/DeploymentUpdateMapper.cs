/*
 * Converts a deployment update between DTO and entity. The shared update fields go through
 * ImmsEntityUpdateMapper first, then the install and uninstall deployment history references are
 * each mapped through IMapper.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeploymentUpdateMapper
{
    internal static LordaLin.Imms.Data.Entities.DeploymentUpdate Map(LordaLin.Imms.Client.DeploymentUpdate_DTO input, LordaLin.Imms.Data.Entities.DeploymentUpdate output, LordaLin.Imms.Data.IMapper mapper)
    {
        // The base step receives the objects cast to ImmsEntityUpdate_DTO and ImmsEntityUpdate,
        // the types ImmsEntityUpdateMapper takes.
        LordaLin.Imms.Data.Mappers.ImmsEntityUpdateMapper.Map((LordaLin.Imms.Client.ImmsEntityUpdate_DTO)input, (LordaLin.Imms.Data.Entities.ImmsEntityUpdate)output, mapper);
        // Both histories have the same target type and are mapped separately, one single-type call
        // each, with no existing destination passed.
        output.InstallDeploymentHistory = mapper.Map<LordaLin.Imms.Data.Entities.DeploymentHistory>(input.InstallDeploymentHistory);
        output.UninstallDeploymentHistory = mapper.Map<LordaLin.Imms.Data.Entities.DeploymentHistory>(input.UninstallDeploymentHistory);
        return output;
    }

    internal static LordaLin.Imms.Client.DeploymentUpdate_DTO Map(LordaLin.Imms.Data.Entities.DeploymentUpdate input, LordaLin.Imms.Client.DeploymentUpdate_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.ImmsEntityUpdateMapper.Map((LordaLin.Imms.Data.Entities.ImmsEntityUpdate)input, (LordaLin.Imms.Client.ImmsEntityUpdate_DTO)output, mapper);
        output.InstallDeploymentHistory = mapper.Map<LordaLin.Imms.Client.DeploymentHistory_DTO>(input.InstallDeploymentHistory);
        output.UninstallDeploymentHistory = mapper.Map<LordaLin.Imms.Client.DeploymentHistory_DTO>(input.UninstallDeploymentHistory);
        return output;
    }
}
