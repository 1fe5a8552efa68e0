/*
 * Maps the link between a contract and a location, together with a default job number, between DTO
 * and entity forms. All three references are mapped through the IMapper after EntityWithIdMapper
 * copies the identity members. A composite key for a DTO can also be built from its Contract and
 * Location.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ContractLocationMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContractLocation Map(ContractLocation_DTO input, LordaLin.Imms.Data.Entities.ContractLocation output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
            output.DefaultJobNumber = mapper.Map<LordaLin.Imms.Data.Entities.JobNumber>(input.DefaultJobNumber);
            output.Location = mapper.Map<LordaLin.Imms.Data.Entities.Location>(input.Location);
            return output;
        }

        internal static ContractLocation_DTO Map(LordaLin.Imms.Data.Entities.ContractLocation input, ContractLocation_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Contract_DTO>(input.Contract);
            output.DefaultJobNumber = mapper.Map<JobNumber_DTO>(input.DefaultJobNumber);
            output.Location = mapper.Map<Location_DTO>(input.Location);
            return output;
        }

        /// <summary>
        /// The key is built from Contract and Location only, in that order, so DefaultJobNumber
        /// plays no part in identifying the link.
        /// </summary>
        internal static object MapCompositeKey(ContractLocation_DTO input, MappingContext context)
        {
            return UniqueKey.CompositeOf(UniqueKey.Of(input.Contract), UniqueKey.Of(input.Location));
        }
    }
}
