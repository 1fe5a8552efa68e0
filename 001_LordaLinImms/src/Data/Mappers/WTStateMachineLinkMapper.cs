/*
 * Maps WTStateMachineLink to and from its DTO. The shared link fields go through
 * CategoryStateMachineLinkMapper, and this mapper then copies only the Contract reference by
 * converting it through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class WTStateMachineLinkMapper
{
    internal static WTStateMachineLink Map(WTStateMachineLink_DTO input, WTStateMachineLink output, IMapper mapper)
    {
        CategoryStateMachineLinkMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Contract>(input.Contract);

        return output;
    }

    internal static WTStateMachineLink_DTO Map(WTStateMachineLink input, WTStateMachineLink_DTO output, IMapper mapper)
    {
        CategoryStateMachineLinkMapper.Map(input, output, mapper);

        output.Contract = mapper.Map<Contract_DTO>(input.Contract);

        return output;
    }

}
