/*
 * Maps a PrintoutRecipient both ways between DTO and entity. AssigneeMapper copies the fields it
 * shares with other assignees, Contract is converted through the IMapper, and Entity is copied as
 * it is.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PrintoutRecipientMapper
{
    internal static Entities.PrintoutRecipient Map(Client.PrintoutRecipient_DTO input, Entities.PrintoutRecipient output, IMapper mapper)
    {
        AssigneeMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Entities.Contract>(input.Contract);
        output.Entity = input.Entity;
        return output;
    }

    internal static Client.PrintoutRecipient_DTO Map(Entities.PrintoutRecipient input, Client.PrintoutRecipient_DTO output, IMapper mapper)
    {
        AssigneeMapper.Map(input, output, mapper);
        output.Contract = mapper.Map<Client.Contract_DTO>(input.Contract);
        output.Entity = input.Entity;
        return output;
    }
}
