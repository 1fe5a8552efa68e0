/*
 * Binds the generic transit action to asset types: the asset MDTO, the six asset attribute value
 * types, asset updates and asset transitions. It adds no members.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetTransit : EntityTransitAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO, AssetUpdate_DTO, AssetMachineTransition_DTO>
    {
    }
}
