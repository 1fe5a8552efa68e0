/*
 * Converts asset types between entity and DTO. EntityTypeMapper handles the common type members.
 * This mapper adds the budget category and the asset category, each built through the shared
 * IMapper from the input value alone rather than mapped into an existing output value.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetTypeMapper
    {
        internal static Entities.AssetType Map(AssetType_DTO input, Entities.AssetType output, IMapper mapper)
        {
            EntityTypeMapper.Map(input, output, mapper);
            output.BudgetCategory = mapper.Map<Entities.BudgetCategory>(input.BudgetCategory);
            output.Category = mapper.Map<Entities.AssetCategory>(input.Category);
            return output;
        }
        internal static AssetType_DTO Map(Entities.AssetType input, AssetType_DTO output, IMapper mapper)
        {
            EntityTypeMapper.Map(input, output, mapper);
            output.BudgetCategory = mapper.Map<BudgetCategory_DTO>(input.BudgetCategory);
            output.Category = mapper.Map<AssetCategory_DTO>(input.Category);
            return output;
        }
    }
}
