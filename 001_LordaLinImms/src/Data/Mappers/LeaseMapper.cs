/*
 * Converts leases between Lease_DTO and the Lease entity in both directions, filling the output
 * object the caller passes. Shared fields go through DataComponentMapper, the cost and vendor are
 * converted through IMapper, and the cycle, dates and notes are copied directly.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class LeaseMapper
{
    #region Methods
    internal static Lease Map(Lease_DTO input, Lease output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        // The entity's existing LeaseCost is handed to the mapper as the destination and the
        // result assigned back, whereas the reverse overload maps the cost with no destination.
        output.LeaseCost = mapper.Map<Price_DTO, Price>(input.LeaseCost, output.LeaseCost);
        output.LeaseCycle = input.LeaseCycle;
        output.LeaseEnd = input.LeaseEnd;
        output.LeaseNotes = input.LeaseNotes;
        output.LeaseStart = input.LeaseStart;
        output.LeaseVendor = mapper.Map<Organization>(input.LeaseVendor);
        return output;
    }
    # endregion

    #region Methods
    internal static Lease_DTO Map(Lease input, Lease_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        output.LeaseCost = mapper.Map<Price_DTO>(input.LeaseCost);
        output.LeaseCycle = input.LeaseCycle;
        output.LeaseEnd = input.LeaseEnd;
        output.LeaseNotes = input.LeaseNotes;
        output.LeaseStart = input.LeaseStart;
        output.LeaseVendor = mapper.Map<Organization_DTO>(input.LeaseVendor);
        return output;
    }
    # endregion
}
