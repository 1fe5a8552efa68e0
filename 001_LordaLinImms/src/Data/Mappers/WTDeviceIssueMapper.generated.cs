/*
 * Converts between WTDeviceIssue and WTDeviceIssue_DTO in either direction. It first copies the
 * id-bearing base members, then the issue's own members, and returns the output instance it was
 * given.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

// This is a generated file, any changes will be lost.
namespace LordaLin.Imms.Data.Mappers
{
    internal static class WTDeviceIssueMapper
    {
        internal static WTDeviceIssue Map(WTDeviceIssue_DTO input, WTDeviceIssue output, IMapper mapper)
        {
            // Base members come first so that the member assignments below take precedence.
            EntityWithIdMapper.Map(input, output, mapper);

            // DeviceIssue and Wt are nested objects converted through mapper. Uuid is a plain
            // value copied as-is.
            output.DeviceIssue = mapper.Map<DeviceIssue>(input.DeviceIssue);
            output.Uuid = input.Uuid;
            output.Wt = mapper.Map<WT>(input.Wt);

            return output;
        }

        internal static WTDeviceIssue_DTO Map(WTDeviceIssue input, WTDeviceIssue_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);

            output.DeviceIssue = mapper.Map<DeviceIssue_DTO>(input.DeviceIssue);
            output.Uuid = input.Uuid;
            output.Wt = mapper.Map<WT_DTO>(input.Wt);

            return output;
        }
    }
}
