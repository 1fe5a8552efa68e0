/*
 * Converts labor rates between LaborRate_DTO and the LaborRate entity in both directions.
 * EntityWithIdMapper handles the id-level fields, the price, category and service terms are
 * converted through IMapper, and RateTerm is copied directly.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LaborRateMapper
{
    #region Methods
    internal static LaborRate Map(LaborRate_DTO input, LaborRate output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        // The entity's current HourlyRate is passed to the mapper as the destination and the
        // result is stored back; the other nested fields, and the reverse overload, map with no
        // destination.
        output.HourlyRate = mapper.Map<Price_DTO, Price>(input.HourlyRate, output.HourlyRate);
        output.LaborCategory = mapper.Map<LaborCategory>(input.LaborCategory);
        output.RateTerm = input.RateTerm;
        output.ServiceTerms = mapper.Map<ServiceTerms>(input.ServiceTerms);
        return output;
    }
    # endregion

    #region Methods
    internal static LaborRate_DTO Map(LaborRate input, LaborRate_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);
        output.HourlyRate = mapper.Map<Price_DTO>(input.HourlyRate);
        output.LaborCategory = mapper.Map<LaborCategory_DTO>(input.LaborCategory);
        output.RateTerm = input.RateTerm;
        output.ServiceTerms = mapper.Map<ServiceTerms_DTO>(input.ServiceTerms);
        return output;
    }
    # endregion
}
