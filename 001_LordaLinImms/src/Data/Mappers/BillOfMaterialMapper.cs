/*
 * Copies a bill of material between client DTO and entity form in both directions, with the base
 * part handled first by EntityWithIdMapper. Items are converted one by one through the mapper,
 * into an observable hash set for the entity and an array for the DTO. The mailing address is
 * mapped against the output's existing value.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BillOfMaterialMapper {
    internal static Entities.BillOfMaterial Map(Client.BillOfMaterial_DTO input, Entities.BillOfMaterial output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        // A null Items list gives null, not an empty set. Otherwise the newly built set replaces
        // the entity's previous items outright.
        output.Items = input.Items?.Map<Entities.BillOfMaterialItem>(mapper).ToObservableHashSet();
        output.MailingAddress = mapper.Map(input.MailingAddress, output.MailingAddress);
        output.Sr = mapper.Map<Entities.SR>(input.Sr);
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);

        return output;
    }

    internal static Client.BillOfMaterial_DTO Map(Entities.BillOfMaterial input, Client.BillOfMaterial_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        // The array keeps the enumeration order of the entity's item set.
        output.Items = input.Items?.Map<Client.BillOfMaterialItem_DTO>(mapper).ToArray();
        output.MailingAddress = mapper.Map(input.MailingAddress, output.MailingAddress);
        output.Sr = mapper.Map<Client.SR_DTO>(input.Sr);
        output.Status = input.Status;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);

        return output;
    }
}
