/*
 * Maps the person fields shared by person types between DTO and entity: base members first, then
 * the three nested objects through the IMapper, then the name, type and time zone values copied
 * directly. Derived person mappers such as PersonHistoryMapper call this to cover the members they
 * inherit.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class PersonBaseMapper
{
    internal static PersonBase Map(PersonBase_DTO input, PersonBase output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        // Address, AddressGeolocation and ContactInfo each pass the entity's current value as the
        // destination, whereas the DTO direction builds them from the entity by target type.
        output.Address = mapper.Map(input.Address, output.Address);
        output.AddressGeolocation = mapper.Map(input.AddressGeolocation, output.AddressGeolocation);
        output.ContactInfo = mapper.Map(input.ContactInfo, output.ContactInfo);
        output.Description = input.Description;
        output.FirstName = input.FirstName;
        // FullName and FullNameOnly are copied as given, not recomputed from the separate name
        // parts.
        output.FullName = input.FullName;
        output.FullNameOnly = input.FullNameOnly;
        output.LastName = input.LastName;
        output.MiddleName = input.MiddleName;
        output.PersonType = input.PersonType;
        output.Salutation = input.Salutation;
        output.Suffix = input.Suffix;
        output.TimeZone = input.TimeZone;
        output.UseEntityTimeZone = input.UseEntityTimeZone;

        return output;
    }

    internal static PersonBase_DTO Map(PersonBase input, PersonBase_DTO output, IMapper mapper)
    {
        EntityWithIdMapper.Map(input, output, mapper);

        output.Address = mapper.Map<Address_DTO>(input.Address);
        output.AddressGeolocation = mapper.Map<Geolocation_DTO>(input.AddressGeolocation);
        output.ContactInfo = mapper.Map<ContactInfo_DTO>(input.ContactInfo);
        output.Description = input.Description;
        output.FirstName = input.FirstName;
        output.FullName = input.FullName;
        output.FullNameOnly = input.FullNameOnly;
        output.LastName = input.LastName;
        output.MiddleName = input.MiddleName;
        output.PersonType = input.PersonType;
        output.Salutation = input.Salutation;
        output.Suffix = input.Suffix;
        output.TimeZone = input.TimeZone;
        output.UseEntityTimeZone = input.UseEntityTimeZone;

        return output;
    }
}
