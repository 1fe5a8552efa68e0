/*
 * Fills a device issue entity from its DTO. DeviceIssueBaseMapper sets the shared fields, then
 * Cause and Resolution are requested from IMapper and Disabled is copied. The three collections
 * are mapped into ObservableHashSet instances, so equal elements collapse into one, and a null DTO
 * collection leaves the entity collection null.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

namespace LordaLin.Imms.Data.Mappers;

using DeviceUpdate = LordaLin.Imms.Data.Entities.DeviceUpdate;

internal static partial class DeviceIssueMapper
{
    internal static DeviceIssue Map(DeviceIssue_DTO input, DeviceIssue output, IMapper mapper)
    {
       DeviceIssueBaseMapper.Map(input, output, mapper);
        output.Cause = mapper.Map<ProblemCause>(input.Cause);
        // DeviceUpdate resolves to the entities type through the alias declared above, so the
        // elements are entities and not DTOs.
        output.DeviceUpdates = input.DeviceUpdates?.Map<DeviceUpdate>(mapper).ToObservableHashSet();
        output.Disabled = input.Disabled;
        output.Resolution = mapper.Map<Resolution>(input.Resolution);
        output.Symptoms = input.Symptoms?.Map<SRSymptom>(mapper).ToObservableHashSet();
        output.Wts = input.Wts?.Map<WTDeviceIssue>(mapper).ToObservableHashSet();

        return output;
    }
}
