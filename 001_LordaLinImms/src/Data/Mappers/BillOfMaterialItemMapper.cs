/*
 * Copies a bill-of-material line between client DTO and entity form in both directions. The base
 * part goes through ResourceBaseMapper rather than EntityWithIdMapper. After that, the parent
 * bill, the manufacturer and the model are converted by type through the mapper, and the
 * purchasing info is mapped against the output's existing value.
 */
namespace LordaLin.Imms.Data.Mappers;

internal static class BillOfMaterialItemMapper {
    internal static Entities.BillOfMaterialItem Map(Client.BillOfMaterialItem_DTO input, Entities.BillOfMaterialItem output, IMapper mapper) {
        ResourceBaseMapper.Map(input, output, mapper);

        output.BillOfMaterial = mapper.Map<Entities.BillOfMaterial>(input.BillOfMaterial);
        output.CustomCategory = input.CustomCategory;
        output.CustomManufacturer = input.CustomManufacturer;
        output.Manufacturer = mapper.Map<Entities.Organization>(input.Manufacturer);
        output.Model = mapper.Map<Entities.AssetModel>(input.Model);
        output.Order = input.Order;
        // PurchasingInfo uses the two-argument Map and passes the output's current value as the
        // target, unlike the reference fields above, which are mapped by type alone.
        output.PurchasingInfo = mapper.Map(input.PurchasingInfo, output.PurchasingInfo);

        return output;
    }

    internal static Client.BillOfMaterialItem_DTO Map(Entities.BillOfMaterialItem input, Client.BillOfMaterialItem_DTO output, IMapper mapper) {
        ResourceBaseMapper.Map(input, output, mapper);

        output.BillOfMaterial = mapper.Map<Client.BillOfMaterial_DTO>(input.BillOfMaterial);
        output.CustomCategory = input.CustomCategory;
        output.CustomManufacturer = input.CustomManufacturer;
        output.Manufacturer = mapper.Map<Client.Organization_DTO>(input.Manufacturer);
        output.Model = mapper.Map<Client.AssetModel_DTO>(input.Model);
        output.Order = input.Order;
        // The DTO direction uses the same two-argument form for PurchasingInfo as the entity
        // direction.
        output.PurchasingInfo = mapper.Map(input.PurchasingInfo, output.PurchasingInfo);

        return output;
    }
}
