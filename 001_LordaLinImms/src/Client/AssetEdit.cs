/*
 * An EAV edit action on Asset_MDTO, closed over the six asset attribute value types.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class AssetEdit
    : EntityEavEditAction<
		Asset_MDTO,
		AssetAttributeString_DTO,
		AssetAttributeLong_DTO,
		AssetAttributeDouble_DTO,
		AssetAttributeChoice_DTO,
		AssetAttributeDatetime_DTO,
		AssetAttributeFile_DTO
	>
{
}
