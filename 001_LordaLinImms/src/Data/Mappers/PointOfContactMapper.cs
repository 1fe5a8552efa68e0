/*
 * Maps a PointOfContact both ways between its client DTO and entity. EntityWithIdMapper copies the
 * base id fields and the name fields are copied directly. ContactInfo and each contact
 * verification are converted by the IMapper, and the verifications become an ObservableHashSet on
 * the entity or an array on the DTO.
 */
namespace LordaLin.Imms.Data.Mappers;
using System.Linq;
using Client = LordaLin.Imms.Client;

internal static class PointOfContactMapper
{
    internal static Entities.PointOfContact Map(Client.PointOfContact_DTO input, Entities.PointOfContact output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // The entity's existing ContactInfo is handed to the mapper as the target so it can be
        // updated in place. The reverse direction passes no target.
        output.ContactInfo = mapper.Map<Client.ContactInfo_DTO, Entities.ContactInfo>(input.ContactInfo, output.ContactInfo);
        output.ContactVerifications = input.ContactVerifications?.Map<Entities.ContactVerification>(mapper).ToObservableHashSet();
        output.FirstName = input.FirstName;
        output.LastName = input.LastName;
        output.MiddleName = input.MiddleName;
        output.Title = input.Title;
        return output;
    }

    internal static Client.PointOfContact_DTO Map(Entities.PointOfContact input, Client.PointOfContact_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.ContactInfo = mapper.Map<Client.ContactInfo_DTO>(input.ContactInfo);
        output.ContactVerifications = input.ContactVerifications?.Map<Client.ContactVerification_DTO>(mapper).ToArray();
        output.FirstName = input.FirstName;
        output.LastName = input.LastName;
        output.MiddleName = input.MiddleName;
        output.Title = input.Title;
        return output;
    }
}
