/*
 * Copies postal address fields between the entity and the client Address_DTO in both directions,
 * after DataComponentMapper has mapped the shared base fields. The two overloads differ only in
 * how Validated is converted.
 */
using LordaLin.Imms.Data.Entities;
using Client = LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers;

internal static class AddressMapper
{
    internal static Address Map(Client.Address_DTO input, Address output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        
        output.Address1 = input.Address1;
        output.Address2 = input.Address2;
        output.City = input.City;
        output.Country = input.Country;
        output.Region = input.Region;
        output.Region2 = input.Region2;
        // The DTO's Validated is nullable. GetValueOrDefault turns a null into the default value
        // of the entity's type instead of throwing.
        output.Validated = input.Validated.GetValueOrDefault();
        output.ZipCode = input.ZipCode;
        return output;
    }

    internal static Client.Address_DTO Map(Address input, Client.Address_DTO output, IMapper mapper)
    {
        DataComponentMapper.Map(input, output, mapper);
        
        output.Address1 = input.Address1;
        output.Address2 = input.Address2;
        output.City = input.City;
        output.Country = input.Country;
        output.Region = input.Region;
        output.Region2 = input.Region2;
        // Assigned directly in this direction, with no conversion.
        output.Validated = input.Validated;
        output.ZipCode = input.ZipCode;
        return output;
    }
}
