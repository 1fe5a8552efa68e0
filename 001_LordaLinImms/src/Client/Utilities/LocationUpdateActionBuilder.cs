/*
 * Extends EntityEavEditActionBuilder for LocationEdit actions but, unlike the asset builders,
 * overrides only deletion. A deleted LocationAttributeFile_DTO has its Location set to EntityRef
 * before the base call, and other deleted values pass through. AddValue is inherited unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities;

[SuppressMessage("ReSharper","UnusedMember.Global")]
public sealed class
    LocationUpdateActionBuilder : EntityEavEditActionBuilder<LocationEdit, Location_MDTO,
        LocationAttributeString_DTO, LocationAttributeLong_DTO, LocationAttributeDouble_DTO,
        LocationAttributeChoice_DTO, LocationAttributeDatetime_DTO, LocationAttributeFile_DTO>
{
    public LocationUpdateActionBuilder(LocationEdit action) : base(action)
    {
    }

    protected override void AddDeletedValue(EavValue_DTO value)
    {
        if (value is LocationAttributeFile_DTO locationFileDto)
        {
            locationFileDto.Location = EntityRef;
        }

        base.AddDeletedValue(value);
    }
}
