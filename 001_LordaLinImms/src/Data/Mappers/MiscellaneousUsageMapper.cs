/*
 * Maps miscellaneous usages both ways. They add no fields of their own, so ResourceUsageMapper
 * copies every member before the same output is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class MiscellaneousUsageMapper
{
	internal static MiscellaneousUsage Map(MiscellaneousUsage_DTO input, MiscellaneousUsage output, IMapper mapper)
	{
		_ = ResourceUsageMapper.Map(input, output, mapper);

		return output;
	}

	internal static MiscellaneousUsage_DTO Map(MiscellaneousUsage input, MiscellaneousUsage_DTO output, IMapper mapper)
	{
		_ = ResourceUsageMapper.Map(input, output, mapper);

		return output;
	}
}
