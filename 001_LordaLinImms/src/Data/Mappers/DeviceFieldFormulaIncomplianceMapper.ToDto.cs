/*
 * Copies a formula incompliance entity onto a supplied DTO. DeviceIncomplianceMapper fills the
 * shared incompliance fields, then Fields and Tokens are assigned directly and the same DTO is
 * returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static partial class DeviceFieldFormulaIncomplianceMapper
{
    internal static DeviceFieldFormulaIncompliance_DTO Map(DeviceFieldFormulaIncompliance input, DeviceFieldFormulaIncompliance_DTO output, IMapper mapper)
    {
       DeviceIncomplianceMapper.Map(input, output, mapper);
        output.Fields = input.Fields;
        output.Tokens = input.Tokens;

        return output;
    }
}
