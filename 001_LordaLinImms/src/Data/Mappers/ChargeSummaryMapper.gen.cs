/*
 * Copies a charge summary between its client DTO form and its data entity form, in both
 * directions. Each direction first lets DataComponentMapper copy the shared base members, then
 * maps the four price totals through the supplied IMapper.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ChargeSummaryMapper
    {
        internal static LordaLin.Imms.Data.Entities.ChargeSummary Map(ChargeSummary_DTO input, LordaLin.Imms.Data.Entities.ChargeSummary output, IMapper mapper)
        {
            // Base members are copied before the price totals; only this type's own members are
            // assigned after it.
            DataComponentMapper.Map(input, output, mapper);
            // Mapping into the entity passes the output's current Price as a second argument for
            // each total, whereas the DTO direction below passes only the source.
            output.GrandTotal = mapper.Map<Price_DTO, LordaLin.Imms.Data.Entities.Price>(input.GrandTotal, output.GrandTotal);
            output.TotalBillableLaborCharge = mapper.Map<Price_DTO, LordaLin.Imms.Data.Entities.Price>(input.TotalBillableLaborCharge, output.TotalBillableLaborCharge);
            output.TotalMaterialUsage = mapper.Map<Price_DTO, LordaLin.Imms.Data.Entities.Price>(input.TotalMaterialUsage, output.TotalMaterialUsage);
            output.TotalMiscellaneousExpense = mapper.Map<Price_DTO, LordaLin.Imms.Data.Entities.Price>(input.TotalMiscellaneousExpense, output.TotalMiscellaneousExpense);
            return output;
        }

        internal static ChargeSummary_DTO Map(LordaLin.Imms.Data.Entities.ChargeSummary input, ChargeSummary_DTO output, IMapper mapper)
        {
            DataComponentMapper.Map(input, output, mapper);
            output.GrandTotal = mapper.Map<Price_DTO>(input.GrandTotal);
            output.TotalBillableLaborCharge = mapper.Map<Price_DTO>(input.TotalBillableLaborCharge);
            output.TotalMaterialUsage = mapper.Map<Price_DTO>(input.TotalMaterialUsage);
            output.TotalMiscellaneousExpense = mapper.Map<Price_DTO>(input.TotalMiscellaneousExpense);
            return output;
        }
    }
}
