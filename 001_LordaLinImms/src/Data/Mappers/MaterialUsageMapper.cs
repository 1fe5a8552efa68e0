/*
 * Maps material usages both ways. ResourceUsageMapper copies the shared usage members, and only
 * the asset model reference is added here, mapped through the mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class MaterialUsageMapper
{
	internal static MaterialUsage Map(MaterialUsage_DTO input, MaterialUsage output, IMapper mapper)
	{
		_ = ResourceUsageMapper.Map(input, output, mapper);
		output.Model = mapper.Map<AssetModel>(input.Model);

		return output;
	}

	internal static MaterialUsage_DTO Map(MaterialUsage input, MaterialUsage_DTO output, IMapper mapper)
	{
		_ = ResourceUsageMapper.Map(input, output, mapper);
		output.Model = mapper.Map<AssetModel_DTO>(input.Model);

		return output;
	}
}
