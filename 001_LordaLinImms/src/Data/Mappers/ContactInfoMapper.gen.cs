/*
 * Copies contact details between the DTO and entity forms in both directions. DataComponentMapper
 * handles the shared base members. The eight contact fields, from the two email addresses to the
 * web site, are then assigned one by one with no conversion or checks, so any value, null
 * included, passes through unchanged.
 */
namespace LordaLin.Imms.Data.Mappers
{
    using LordaLin.Imms.Client;

    internal static class ContactInfoMapper
    {
        internal static LordaLin.Imms.Data.Entities.ContactInfo Map(ContactInfo_DTO input, LordaLin.Imms.Data.Entities.ContactInfo output, IMapper mapper)
        {
            DataComponentMapper.Map(input, output, mapper);
            // A new contact field must be added to both overloads, or one direction of the round
            // trip will drop it.
            output.Email = input.Email;
            output.Email2 = input.Email2;
            output.Fax = input.Fax;
            output.Mobile = input.Mobile;
            output.Pager = input.Pager;
            output.Phone = input.Phone;
            output.TextMessage = input.TextMessage;
            output.WebSite = input.WebSite;
            return output;
        }

        internal static ContactInfo_DTO Map(LordaLin.Imms.Data.Entities.ContactInfo input, ContactInfo_DTO output, IMapper mapper)
        {
            DataComponentMapper.Map(input, output, mapper);
            output.Email = input.Email;
            output.Email2 = input.Email2;
            output.Fax = input.Fax;
            output.Mobile = input.Mobile;
            output.Pager = input.Pager;
            output.Phone = input.Phone;
            output.TextMessage = input.TextMessage;
            output.WebSite = input.WebSite;
            return output;
        }
    }
}
