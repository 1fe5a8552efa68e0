/*
 * Maps mobile verifications both ways. Everything is copied by ContactVerificationMapper, since
 * this type adds no members, and the same output object is returned.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Data.Mappers;

internal static class MobileVerificationMapper
{
	internal static MobileVerification Map(MobileVerification_DTO input, MobileVerification output, IMapper mapper)
	{
		_ = ContactVerificationMapper.Map(input, output, mapper);

		return output;
	}

	internal static MobileVerification_DTO Map(MobileVerification input, MobileVerification_DTO output, IMapper mapper)
	{
		_ = ContactVerificationMapper.Map(input, output, mapper);

		return output;
	}
}
