/*
 * Maps a contract's default assignee between DTO and entity forms. AssigneeMapper copies the
 * members common to assignees, and this class adds only the owning Contract, mapped through the
 * IMapper.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ContractDefaultAssigneeMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContractDefaultAssignee Map(ContractDefaultAssignee_DTO input, LordaLin.Imms.Data.Entities.ContractDefaultAssignee output, IMapper mapper)
        {
            // The base step here is AssigneeMapper rather than EntityWithIdMapper, so the assignee
            // members arrive through it.
            AssigneeMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
            return output;
        }

        internal static ContractDefaultAssignee_DTO Map(LordaLin.Imms.Data.Entities.ContractDefaultAssignee input, ContractDefaultAssignee_DTO output, IMapper mapper)
        {
            AssigneeMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Contract_DTO>(input.Contract);
            return output;
        }
    }
}
