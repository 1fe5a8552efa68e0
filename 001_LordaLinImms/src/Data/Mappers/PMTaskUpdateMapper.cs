/*
 * Maps a PMTaskUpdate both ways between DTO and entity. TaskUpdateMapper does all of the copying,
 * and each method only returns the passed-in output typed as the PM-specific class.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PMTaskUpdateMapper
{
    internal static Entities.PMTaskUpdate Map(Client.PMTaskUpdate_DTO input, Entities.PMTaskUpdate output, IMapper mapper)
    {
        TaskUpdateMapper.Map(input, output, mapper);
        return output;
    }

    internal static Client.PMTaskUpdate_DTO Map(Entities.PMTaskUpdate input, Client.PMTaskUpdate_DTO output, IMapper mapper)
    {
        TaskUpdateMapper.Map(input, output, mapper);
        return output;
    }
}
