/*
 * Fills the shared device issue fields of an entity from its DTO, starting from the identity
 * fields. The related objects are requested from IMapper by entity type, and the times and Uuid
 * are assigned directly. DeviceIssueMapper relies on this step.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceIssueBaseMapper
{
    internal static DeviceIssueBase Map(DeviceIssueBase_DTO input, DeviceIssueBase output, IMapper mapper)
    {
       EntityWithIdMapper.Map(input, output, mapper);
        output.Asset = mapper.Map<Asset>(input.Asset);
        output.Device = mapper.Map<Device>(input.Device);
        output.Location = mapper.Map<Location>(input.Location);
        output.ResolveBefore = mapper.Map<DeviceState>(input.ResolveBefore);
        output.Sr = mapper.Map<SR>(input.Sr);
        output.TimeOccurred = input.TimeOccurred;
        output.TimeRestored = input.TimeRestored;
        output.Uuid = input.Uuid;

        return output;
    }
}
