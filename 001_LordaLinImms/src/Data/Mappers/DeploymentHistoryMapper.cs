/*
 * Converts a deployment history record, which ties an asset and a device to install and uninstall
 * deployment data, between DTO and entity. Identity fields go through EntityWithIdMapper,
 * references go through IMapper, and LastActionDate is copied.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeploymentHistoryMapper
{
    internal static LordaLin.Imms.Data.Entities.DeploymentHistory Map(LordaLin.Imms.Client.DeploymentHistory_DTO input, LordaLin.Imms.Data.Entities.DeploymentHistory output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Client.EntityWithId_DTO)input, (LordaLin.Imms.Data.Entities.EntityWithId)output, mapper);
        output.Asset = mapper.Map<LordaLin.Imms.Data.Entities.Asset>(input.Asset);
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        // InstallData and UninstallData use the two-type Map overload, which receives the entity's
        // current value as the destination. IMapper can therefore fill that existing object; what
        // happens when the value is null is decided inside IMapper.
        output.InstallData = mapper.Map<LordaLin.Imms.Client.DeploymentData_DTO, LordaLin.Imms.Data.Entities.DeploymentData>(input.InstallData, output.InstallData);
        output.LastActionDate = input.LastActionDate;
        output.UninstallData = mapper.Map<LordaLin.Imms.Client.DeploymentData_DTO, LordaLin.Imms.Data.Entities.DeploymentData>(input.UninstallData, output.UninstallData);
        return output;
    }

    internal static LordaLin.Imms.Client.DeploymentHistory_DTO Map(LordaLin.Imms.Data.Entities.DeploymentHistory input, LordaLin.Imms.Client.DeploymentHistory_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.EntityWithIdMapper.Map((LordaLin.Imms.Data.Entities.EntityWithId)input, (LordaLin.Imms.Client.EntityWithId_DTO)output, mapper);
        output.Asset = mapper.Map<LordaLin.Imms.Client.Asset_DTO>(input.Asset);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        // This direction uses the single-type overload, so the DTO's current InstallData and
        // UninstallData are not passed in as destinations.
        output.InstallData = mapper.Map<LordaLin.Imms.Client.DeploymentData_DTO>(input.InstallData);
        output.LastActionDate = input.LastActionDate;
        output.UninstallData = mapper.Map<LordaLin.Imms.Client.DeploymentData_DTO>(input.UninstallData);
        return output;
    }
}
