/*
 * Maps the link between a contract and a job number between DTO and entity forms.
 * EntityWithIdMapper copies the identity members, then both ends of the link are mapped through
 * the IMapper into the matching entity or DTO type. The record carries no scalar fields of its
 * own.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ContractJobNumberMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContractJobNumber Map(ContractJobNumber_DTO input, LordaLin.Imms.Data.Entities.ContractJobNumber output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
            output.JobNumber = mapper.Map<LordaLin.Imms.Data.Entities.JobNumber>(input.JobNumber);
            return output;
        }

        internal static ContractJobNumber_DTO Map(LordaLin.Imms.Data.Entities.ContractJobNumber input, ContractJobNumber_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Contract_DTO>(input.Contract);
            output.JobNumber = mapper.Map<JobNumber_DTO>(input.JobNumber);
            return output;
        }
    }
}
