/*
 * Copies a budget category between client DTO and entity form in both directions, with the base
 * part handled first by EntityWithIdMapper. The linked asset types and the creating and updating
 * users go through the mapper. Every other field, including LastModified, UpdateNotes and Uuid, is
 * assigned directly.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BudgetCategoryMapper {
    internal static Entities.BudgetCategory Map(Client.BudgetCategory_DTO input, Entities.BudgetCategory output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        // Null AssetTypes stays null. Otherwise a new set of mapped asset types replaces the
        // category's previous links, so types missing from the DTO are dropped.
        output.AssetTypes = input.AssetTypes?.Map<Entities.AssetType>(mapper).ToObservableHashSet();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        output.UpdateNotes = input.UpdateNotes;
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Client.BudgetCategory_DTO Map(Entities.BudgetCategory input, Client.BudgetCategory_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        // ToArray puts the asset types in the set's enumeration order.
        output.AssetTypes = input.AssetTypes?.Map<Client.AssetType_DTO>(mapper).ToArray();
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Disabled = input.Disabled;
        output.LastModified = input.LastModified;
        output.Name = input.Name;
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        output.UpdateNotes = input.UpdateNotes;
        output.Uuid = input.Uuid;

        return output;
    }
}
