/*
 * Converts a device issue entity to its DTO. DeviceIssueBaseMapper fills the shared issue fields,
 * then Cause and Resolution go through IMapper and Disabled is copied. DeviceUpdates, Symptoms and
 * Wts are mapped element by element into arrays, and each stays null when the entity collection is
 * null.
 */
using System.Linq;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceIssueMapper
{
    internal static DeviceIssue_DTO Map(DeviceIssue input, DeviceIssue_DTO output, IMapper mapper)
    {
       DeviceIssueBaseMapper.Map(input, output, mapper);
        output.Cause = mapper.Map<ProblemCause_DTO>(input.Cause);
        output.DeviceUpdates = input.DeviceUpdates?.Map<DeviceUpdate_DTO>(mapper).ToArray();
        output.Disabled = input.Disabled;
        output.Resolution = mapper.Map<Resolution_DTO>(input.Resolution);
        output.Symptoms = input.Symptoms?.Map<SRSymptom_DTO>(mapper).ToArray();
        output.Wts = input.Wts?.Map<WTDeviceIssue_DTO>(mapper).ToArray();

        return output;
    }
}
