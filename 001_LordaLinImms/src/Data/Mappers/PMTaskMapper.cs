/*
 * Maps a PMTask both ways between entity and client DTO, with extra overloads for PMTask_MDTO. The
 * MDTO overloads delegate to the PMTask_DTO overloads. Those first let ImmsTaskMapper copy the
 * general task fields, then copy the certification and form fields and convert the users and the
 * Rule through the IMapper.
 */
namespace LordaLin.Imms.Data.Mappers;
using Client = LordaLin.Imms.Client;

internal static class PMTaskMapper
{
    internal static Entities.PMTask Map(Client.PMTask_MDTO input, Entities.PMTask output, IMapper mapper)
    {
        // The cast makes overload resolution pick the PMTask_DTO overload instead of this one. The
        // entity is filled there and then returned here.
        Map((Client.PMTask_DTO)input, output, mapper);
        return output;
    }

    internal static Client.PMTask_MDTO Map(Entities.PMTask input, Client.PMTask_MDTO output, IMapper mapper)
    {
        // The same cast in reverse: the DTO overload fills the object, and it is returned still
        // typed as PMTask_MDTO.
        Map(input, (Client.PMTask_DTO)output, mapper);
        return output;
    }

    internal static Entities.PMTask Map(Client.PMTask_DTO input, Entities.PMTask output, IMapper mapper)
    {
        ImmsTaskMapper.Map(input, output, mapper);
        output.CertificationDate = input.CertificationDate;
        output.CertifiedBy = mapper.Map<Entities.User>(input.CertifiedBy);
        output.FormResult = input.FormResult;
        output.FormSavedBy = mapper.Map<Entities.User>(input.FormSavedBy);
        output.FormSavedDate = input.FormSavedDate;
        output.Rule = mapper.Map<Entities.PMRule>(input.Rule);
        return output;
    }

    internal static Client.PMTask_DTO Map(Entities.PMTask input, Client.PMTask_DTO output, IMapper mapper)
    {
        ImmsTaskMapper.Map(input, output, mapper);
        output.CertificationDate = input.CertificationDate;
        output.CertifiedBy = mapper.Map<Client.User_DTO>(input.CertifiedBy);
        output.FormResult = input.FormResult;
        output.FormSavedBy = mapper.Map<Client.User_DTO>(input.FormSavedBy);
        output.FormSavedDate = input.FormSavedDate;
        output.Rule = mapper.Map<Client.PMRule_DTO>(input.Rule);
        return output;
    }
}
