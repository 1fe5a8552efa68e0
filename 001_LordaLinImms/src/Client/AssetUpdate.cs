/*
 * Binds the generic update action to asset types in the same way as AssetTransit, but without the
 * transition type parameter.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetUpdate : EntityUpdateAction<Asset_MDTO, AssetAttributeString_DTO, AssetAttributeLong_DTO, AssetAttributeDouble_DTO, AssetAttributeChoice_DTO, AssetAttributeDatetime_DTO, AssetAttributeFile_DTO, AssetUpdate_DTO>
    {
    }
}
