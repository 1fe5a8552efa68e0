/*
 * Copies a compliance record, which holds a message and a non-compliant flag, between the DTO and
 * entity forms. DataComponentMapper copies the shared base members first, and both fields are then
 * assigned directly, the same way in each direction.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ComplianceMapper
    {
        internal static LordaLin.Imms.Data.Entities.Compliance Map(Compliance_DTO input, LordaLin.Imms.Data.Entities.Compliance output, IMapper mapper)
        {
            DataComponentMapper.Map(input, output, mapper);
            output.ComplianceMessage = input.ComplianceMessage;
            output.NonCompliant = input.NonCompliant;
            return output;
        }

        internal static Compliance_DTO Map(LordaLin.Imms.Data.Entities.Compliance input, Compliance_DTO output, IMapper mapper)
        {
            DataComponentMapper.Map(input, output, mapper);
            output.ComplianceMessage = input.ComplianceMessage;
            output.NonCompliant = input.NonCompliant;
            return output;
        }
    }
}
