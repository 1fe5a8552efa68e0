/*
 * Copies a materialized path both ways: DataComponentMapper handles the base component members,
 * and the Path value is assigned unchanged.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class MaterializedPathMapper
{
	internal static MaterializedPath Map(MaterializedPath_DTO input, MaterializedPath output, IMapper mapper)
	{
		_ = DataComponentMapper.Map(input, output, mapper);
		output.Path = input.Path;

		return output;
	}

	internal static MaterializedPath_DTO Map(MaterializedPath input, MaterializedPath_DTO output, IMapper mapper)
	{
		_ = DataComponentMapper.Map(input, output, mapper);
		output.Path = input.Path;

		return output;
	}
}
