/*
 * Copies payment terms in both directions: the base mapping, then the Name.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class PaymentTermsMapper
{
    internal static PaymentTerms Map(PaymentTerms_DTO input, PaymentTerms output, IMapper mapper)
    {
        // Base members are mapped before Name, which is the only member this type adds here.
        EntityWithIdMapper.Map(input, output, mapper);

        output.Name = input.Name;

        return output;
    }

    internal static PaymentTerms_DTO Map(PaymentTerms input, PaymentTerms_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Name = input.Name;

        return output;
    }
}
