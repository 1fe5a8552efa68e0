/*
 * Copies the four EnforceEavValidationOn flags (contract add, create, edit and state change)
 * between the AssetSetting entity and InstanceSettingAssetSetting_MDTO, with one overload per
 * direction. Neither overload calls a base mapper, so these flags are the only members
 * transferred. Each overload writes into the supplied output and returns it.
 */
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data.Mappers
{
    internal static class AssetSettingMapper
    {
        internal static Entities.AssetSetting Map(InstanceSettingAssetSetting_MDTO input, Entities.AssetSetting output, IMapper mapper)
        {
            output.EnforceEavValidationOnContractAdd = input.EnforceEavValidationOnContractAdd;
            output.EnforceEavValidationOnCreate = input.EnforceEavValidationOnCreate;
            output.EnforceEavValidationOnEdit = input.EnforceEavValidationOnEdit;
            output.EnforceEavValidationOnStateChange = input.EnforceEavValidationOnStateChange;
            return output;
        }

        internal static InstanceSettingAssetSetting_MDTO Map(Entities.AssetSetting input, InstanceSettingAssetSetting_MDTO output, IMapper mapper)
        {
            output.EnforceEavValidationOnContractAdd = input.EnforceEavValidationOnContractAdd;
            output.EnforceEavValidationOnCreate = input.EnforceEavValidationOnCreate;
            output.EnforceEavValidationOnEdit = input.EnforceEavValidationOnEdit;
            output.EnforceEavValidationOnStateChange = input.EnforceEavValidationOnStateChange;
            return output;
        }
    }
}
