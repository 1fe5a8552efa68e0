/*
 * Maps a Person between DTO and entity. The DTO keeps three separate verification lists, while the
 * entity holds them all in one ContactVerifications set. Toward the entity the lists are merged,
 * and toward the DTO the set is split again by exact runtime type.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Data.Mappers;

internal static class PersonMapper
{
    internal static Person Map(Person_DTO input, Person output, IMapper mapper)
    {
        PersonBaseMapper.Map(input, output, mapper);

        if (input.ContactVerifications is not null)
            output.ContactVerifications = input.ContactVerifications
                .Map<LordaLin.Imms.Data.Entities.ContactVerification>(mapper)
                .ToObservableHashSet();

        // Concat keeps the entries already on the output set, so mapping all three lists merges
        // them into one. The `?? []` lets this run when no set exists yet.
        if (input.EmailVerifications is not null)
            output.ContactVerifications = input.EmailVerifications
                .Map<EmailVerification>(mapper)
                .Concat(output.ContactVerifications ?? [])
                .ToObservableHashSet();

        if (input.MobileVerifications is not null)
            output.ContactVerifications = input.MobileVerifications
                .Map<MobileVerification>(mapper)
                .Concat(output.ContactVerifications ?? [])
                .ToObservableHashSet();

        return output;
    }

    internal static Person_DTO Map(Person input, Person_DTO output, IMapper mapper)
    {
        PersonBaseMapper.Map(input, output, mapper);

        // The exact type comparison, rather than `is`, puts each derived verification type only in
        // its own list and keeps it out of the general one.
        output.ContactVerifications = input.ContactVerifications?.Where(
            it => typeof(LordaLin.Imms.Data.Entities.ContactVerification) == it.GetType()).Map<ContactVerification_DTO>(mapper).ToArray();
        output.EmailVerifications = input.ContactVerifications?.Where(
            it => typeof(EmailVerification) == it.GetType()).Map<EmailVerification_DTO>(mapper).ToArray();
        output.MobileVerifications = input.ContactVerifications?.Where(
            it => typeof(MobileVerification) == it.GetType()).Map<MobileVerification_DTO>(mapper).ToArray();

        return output;
    }
}
