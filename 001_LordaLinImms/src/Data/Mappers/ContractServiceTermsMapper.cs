/*
 * Extends the shared service-terms mapping with the owning contract. ServiceTermsMapper fills
 * every common field first, then only Contract is set here, through the mapper in each direction.
 * Changes to any other field belong in ServiceTermsMapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractServiceTermsMapper
{
    internal static Data.Entities.ContractServiceTerms Map(Client.ContractServiceTerms_DTO input, Data.Entities.ContractServiceTerms output, IMapper mapper)
    {
        ServiceTermsMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        return output;
    }

    internal static Client.ContractServiceTerms_DTO Map(Data.Entities.ContractServiceTerms input, Client.ContractServiceTerms_DTO output, IMapper mapper)
    {
        ServiceTermsMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        return output;
    }
}
