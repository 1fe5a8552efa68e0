/*
 * Converts a device asset compliance job between DTO and entity. The job state part goes through
 * JobStateMapper, then the Device reference goes through IMapper.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
namespace LordaLin.Imms.Data.Mappers;

internal static class DeviceAssetComplianceJobMapper
{
    internal static LordaLin.Imms.Data.Entities.DeviceAssetComplianceJob Map(LordaLin.Imms.Client.DeviceAssetComplianceJob_DTO input, LordaLin.Imms.Data.Entities.DeviceAssetComplianceJob output, LordaLin.Imms.Data.IMapper mapper)
    {
        // JobStateMapper fills the inherited job fields first, and this mapper adds only Device on
        // top of them, in the same order in both directions.
        LordaLin.Imms.Data.Mappers.JobStateMapper.Map((LordaLin.Imms.Client.JobState_DTO)input, (LordaLin.Imms.Data.Entities.JobState)output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Data.Entities.Device>(input.Device);
        return output;
    }

    internal static LordaLin.Imms.Client.DeviceAssetComplianceJob_DTO Map(LordaLin.Imms.Data.Entities.DeviceAssetComplianceJob input, LordaLin.Imms.Client.DeviceAssetComplianceJob_DTO output, LordaLin.Imms.Data.IMapper mapper)
    {
        LordaLin.Imms.Data.Mappers.JobStateMapper.Map((LordaLin.Imms.Data.Entities.JobState)input, (LordaLin.Imms.Client.JobState_DTO)output, mapper);
        output.Device = mapper.Map<LordaLin.Imms.Client.Device_DTO>(input.Device);
        return output;
    }
}
