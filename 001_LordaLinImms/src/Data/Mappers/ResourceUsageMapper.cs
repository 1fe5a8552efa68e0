/*
 * Converts resource usage records between their DTO and entity forms. Each direction runs the
 * shared resource base mapping first and then copies its own fields.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class ResourceUsageMapper
{
	internal static ResourceUsage Map(ResourceUsage_DTO input, ResourceUsage output, IMapper mapper)
	{
		ResourceBaseMapper.Map(input, output, mapper);
		// When the DTO carries no update and the object being mapped one level up is an update,
		// that parent is reused instead of mapping null.
		output.Update = input.Update == null && mapper.Context.Parent?.Output is ImmsEntityUpdate parentUpdate ? parentUpdate : mapper.Map<ImmsEntityUpdate>(input.Update);
		output.Uuid = input.Uuid;
		return output;
	}

	internal static ResourceUsage_DTO Map(ResourceUsage input, ResourceUsage_DTO output, IMapper mapper)
	{
		ResourceBaseMapper.Map(input, output, mapper);
		output.Update = mapper.Map<ImmsEntityUpdate_DTO>(input.Update);
		return output;
	}
}
