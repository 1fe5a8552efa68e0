/*
 * Maps a contract's form template between DTO and entity forms. After EntityWithIdMapper copies
 * the identity members, the owning Contract and the file's metadata are mapped through the
 * IMapper, and the file name is copied as a plain string.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ContractFormTemplateMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContractFormTemplate Map(ContractFormTemplate_DTO input, LordaLin.Imms.Data.Entities.ContractFormTemplate output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<LordaLin.Imms.Data.Entities.Contract>(input.Contract);
            output.FileMetaData = mapper.Map<LordaLin.Imms.Data.Entities.FileMetaData>(input.FileMetaData);
            // FileName is its own member alongside FileMetaData. The two are copied independently,
            // so nothing here keeps them consistent with each other.
            output.FileName = input.FileName;
            return output;
        }

        internal static ContractFormTemplate_DTO Map(LordaLin.Imms.Data.Entities.ContractFormTemplate input, ContractFormTemplate_DTO output, IMapper mapper)
        {
            EntityWithIdMapper.Map(input, output, mapper);
            output.Contract = mapper.Map<Contract_DTO>(input.Contract);
            output.FileMetaData = mapper.Map<FileMetaData_DTO>(input.FileMetaData);
            output.FileName = input.FileName;
            return output;
        }
    }
}
