/*
 * Fills the Asset back-reference of values added through an AssetUpdate action, then defers to the
 * EntityUpdateActionBuilder base, whose extra type argument here is AssetUpdate_DTO. Matching is
 * by the runtime type of the value, across the six asset attribute DTO kinds. Setting Asset before
 * the base call means the base receives a value that is already linked.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LordaLin.Imms.Client.Utilities;

[SuppressMessage("ReSharper","UnusedMember.Global")]
public sealed class
    AssetUpdateActionBuilder : EntityUpdateActionBuilder<AssetUpdate, Asset_MDTO, AssetAttributeString_DTO,
        AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO,
        AssetAttributeFile_DTO, AssetUpdate_DTO>
{
    public AssetUpdateActionBuilder(AssetUpdate action) : base(action)
    {
    }

    protected override void AddValue(EavValue_DTO value, EavDatatype type)
    {
        switch (value)
        {
            case AssetAttributeLong_DTO assetAttributeLongDto:
                assetAttributeLongDto.Asset = EntityRef;
                break;
            case AssetAttributeChoice_DTO assetAttributeChoiceDto:
                assetAttributeChoiceDto.Asset = EntityRef;
                break;
            case AssetAttributeDatetime_DTO assetAttributeDatetimeDto:
                assetAttributeDatetimeDto.Asset = EntityRef;
                break;
            case AssetAttributeDouble_DTO assetAttributeDoubleDto:
                assetAttributeDoubleDto.Asset = EntityRef;
                break;
            case AssetAttributeString_DTO assetAttributeStringDto:
                assetAttributeStringDto.Asset = EntityRef;
                break;
            case AssetAttributeFile_DTO assetAttributeFileDto:
                assetAttributeFileDto.Asset = EntityRef;
                break;
            default:
                // Any other EavValue_DTO subtype ends here, so nothing reaches the base; the
                // EavDatatype name becomes the parameter name.
                throw new ArgumentOutOfRangeException(type.ToString());
        }

        base.AddValue(value, type);
    }

    protected override void AddDeletedValue(EavValue_DTO value)
    {
        // Only file attributes are linked on deletion; other deleted values go to the base as they
        // are.
        if (value is AssetAttributeFile_DTO assetFileDto)
        {
            assetFileDto.Asset = EntityRef;
        }

        base.AddDeletedValue(value);
    }
}
