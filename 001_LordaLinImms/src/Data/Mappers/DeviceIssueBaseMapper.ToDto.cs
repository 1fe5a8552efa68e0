/*
 * Copies the fields shared by device issues onto a DTO, after EntityWithIdMapper sets the
 * identity. Asset, Device, Location, ResolveBefore and Sr are converted through IMapper, while
 * TimeOccurred, TimeRestored and Uuid are assigned directly. DeviceIssueMapper calls this first.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceIssueBaseMapper
{
    internal static DeviceIssueBase_DTO Map(DeviceIssueBase input, DeviceIssueBase_DTO output, IMapper mapper)
    {
       EntityWithIdMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset_DTO>(input.Asset);
        output.Device = mapper.Map<Device_DTO>(input.Device);
        output.Location = mapper.Map<Location_DTO>(input.Location);
        // ResolveBefore is a device state rather than a timestamp, so it is converted as a
        // DeviceState_DTO.
        output.ResolveBefore = mapper.Map<DeviceState_DTO>(input.ResolveBefore);
        output.Sr = mapper.Map<SR_DTO>(input.Sr);
        output.TimeOccurred = input.TimeOccurred;
        output.TimeRestored = input.TimeRestored;
        output.Uuid = input.Uuid;

        return output;
    }
}
