/*
 * Converts a contract printout template between DTO and entity. Entity and Name are copied
 * directly, and the owning Contract and the FileMetaData go through the mapper.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class ContractPrintoutTemplateMapper
{
    internal static Data.Entities.ContractPrintoutTemplate Map(Client.ContractPrintoutTemplate_DTO input, Data.Entities.ContractPrintoutTemplate output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // The back-reference to the owning contract goes through the mapper. Mapping a template
        // can therefore lead into ContractMapper, whose PrintoutTemplates collection leads back
        // here.
        output.Contract = mapper.Map<Data.Entities.Contract>(input.Contract);
        output.Entity = input.Entity;
        output.FileMetaData = mapper.Map<Data.Entities.FileMetaData>(input.FileMetaData);
        output.Name = input.Name;
        return output;
    }

    internal static Client.ContractPrintoutTemplate_DTO Map(Data.Entities.ContractPrintoutTemplate input, Client.ContractPrintoutTemplate_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.Entity = input.Entity;
        output.FileMetaData = mapper.Map<Client.FileMetaData_DTO>(input.FileMetaData);
        output.Name = input.Name;
        return output;
    }
}
