/*
 * Converts stock-keeping-unit records between DTO and entity form. Scalar fields are copied
 * directly, while dimensions and weight go through the shared mapper.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class SKUMapper
{
	internal static SKU Map(SKU_DTO input, SKU output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.PerSKUAmount = input.PerSKUAmount;
		output.PerSKUUnits = input.PerSKUUnits;
		// The entity's current dimensions are handed to the mapper as the destination for the DTO
		// value, and the result is assigned back. Weight is handled the same way below.
		output.SkuDimensions = mapper.Map<Dimensions_DTO, Dimensions>(input.SkuDimensions, output.SkuDimensions);
		output.SkuMeasureCategory = input.SkuMeasureCategory;
		output.SkuNumber = input.SkuNumber;
		output.SkuType = input.SkuType;
		output.SkuWeight = mapper.Map<Weight_DTO, Weight>(input.SkuWeight, output.SkuWeight);
		output.Upc = input.Upc;
		return output;
	}

	internal static SKU_DTO Map(SKU input, SKU_DTO output, IMapper mapper)
	{
		EntityWithIdMapper.Map(input, output, mapper);
		output.PerSKUAmount = input.PerSKUAmount;
		output.PerSKUUnits = input.PerSKUUnits;
		// No destination is passed in this direction, so whatever the mapper returns replaces what
		// the DTO held before.
		output.SkuDimensions = mapper.Map<Dimensions_DTO>(input.SkuDimensions);
		output.SkuMeasureCategory = input.SkuMeasureCategory;
		output.SkuNumber = input.SkuNumber;
		output.SkuType = input.SkuType;
		output.SkuWeight = mapper.Map<Weight_DTO>(input.SkuWeight);
		output.Upc = input.Upc;
		return output;
	}
}
