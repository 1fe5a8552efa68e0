/*
 * Copies a single budget line between client DTO and entity form in both directions. After
 * EntityWithIdMapper handles the base part, the linked asset model, asset type, budget, budget
 * category, device and users are each converted by type through the mapper. The unit cost is
 * mapped as a nested value, and the counts, totals and lifetime are assigned directly. Both
 * methods keep the same field order, which makes it easy to check that a field added on one side
 * also appears on the other.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BudgetItemMapper {
    internal static Entities.BudgetItem Map(Client.BudgetItem_DTO input, Entities.BudgetItem output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        // Each linked object is mapped by its target type alone, and the entity's current
        // reference is not passed to the mapper.
        output.AssetModel = mapper.Map<Entities.AssetModel>(input.AssetModel);
        output.AssetType = mapper.Map<Entities.AssetType>(input.AssetType);
        output.AverageReplacements = input.AverageReplacements;
        output.Budget = mapper.Map<Entities.Budget>(input.Budget);
        output.BudgetCategory = mapper.Map<Entities.BudgetCategory>(input.BudgetCategory);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Entities.User>(input.CreatedBy);
        output.Description = input.Description;
        output.Device = mapper.Map<Entities.Device>(input.Device);
        // IndividualReplacements, AverageReplacements, Installed and InstalledTotal are copied as
        // given and are not recalculated here from Quantity or Lifetime.
        output.IndividualReplacements = input.IndividualReplacements;
        output.Installed = input.Installed;
        output.InstalledTotal = input.InstalledTotal;
        output.Lifetime = input.Lifetime;
        output.Quantity = input.Quantity;
        // UnitCost goes through the two-argument Map, with the entity's current value passed as
        // the target.
        output.UnitCost = mapper.Map(input.UnitCost, output.UnitCost);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Entities.User>(input.UpdatedBy);
        output.Uuid = input.Uuid;

        return output;
    }

    internal static Client.BudgetItem_DTO Map(Entities.BudgetItem input, Client.BudgetItem_DTO output, IMapper mapper) {
        EntityWithIdMapper.Map(input, output, mapper);

        output.AssetModel = mapper.Map<Client.AssetModel_DTO>(input.AssetModel);
        output.AssetType = mapper.Map<Client.AssetType_DTO>(input.AssetType);
        output.AverageReplacements = input.AverageReplacements;
        output.Budget = mapper.Map<Client.Budget_DTO>(input.Budget);
        output.BudgetCategory = mapper.Map<Client.BudgetCategory_DTO>(input.BudgetCategory);
        output.Created = input.Created;
        output.CreatedBy = mapper.Map<Client.User_DTO>(input.CreatedBy);
        output.Description = input.Description;
        output.Device = mapper.Map<Client.Device_DTO>(input.Device);
        output.IndividualReplacements = input.IndividualReplacements;
        output.Installed = input.Installed;
        output.InstalledTotal = input.InstalledTotal;
        output.Lifetime = input.Lifetime;
        output.Quantity = input.Quantity;
        // In this direction UnitCost is mapped by target type alone into a Price_DTO, unlike the
        // two-argument form used toward the entity.
        output.UnitCost = mapper.Map<Client.Price_DTO>(input.UnitCost);
        output.Updated = input.Updated;
        output.UpdatedBy = mapper.Map<Client.User_DTO>(input.UpdatedBy);
        output.Uuid = input.Uuid;

        return output;
    }
}
