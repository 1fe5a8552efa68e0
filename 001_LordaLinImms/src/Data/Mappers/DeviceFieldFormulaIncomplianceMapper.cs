/*
 * Fills a supplied formula incompliance entity from its DTO. DeviceIncomplianceMapper sets the
 * shared incompliance fields first, then Fields and Tokens are assigned directly and the passed
 * entity is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceFieldFormulaIncomplianceMapper
{
    internal static DeviceFieldFormulaIncompliance Map(DeviceFieldFormulaIncompliance_DTO input, DeviceFieldFormulaIncompliance output, IMapper mapper)
    {
       DeviceIncomplianceMapper.Map(input, output, mapper);
        output.Fields = input.Fields;
        output.Tokens = input.Tokens;

        return output;
    }
}
