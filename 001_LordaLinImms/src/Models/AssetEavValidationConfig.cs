/*
 * Turns an instance's asset settings into three flags that decide whether EAV validation runs on
 * create, on edit and on state change. Each flag defaults to true and is overridden only by a
 * setting that has a value.
 */
using LordaLin.Imms.Data.Entities;

namespace LordaLin.Imms.Models;

public sealed class AssetEavValidationConfig
{
    public bool ValidateOnCreate { get; } = true;

    public bool ValidateOnEdit { get; } = true;

    public bool ValidateOnStateChange { get; } = true;

    public AssetEavValidationConfig(InstanceSetting instanceSetting)
    {
        // A null instance setting or a missing AssetSetting leaves all three flags at true.
        if (instanceSetting?.AssetSetting == null) return;
        
        if (instanceSetting.AssetSetting.EnforceEavValidationOnCreate.HasValue)
        {
            ValidateOnCreate = instanceSetting.AssetSetting.EnforceEavValidationOnCreate.Value;
        }
        
        if (instanceSetting.AssetSetting.EnforceEavValidationOnEdit.HasValue)
        {
            ValidateOnEdit = instanceSetting.AssetSetting.EnforceEavValidationOnEdit.Value;
        }
        
        if (instanceSetting.AssetSetting.EnforceEavValidationOnStateChange.HasValue)
        {
            ValidateOnStateChange = instanceSetting.AssetSetting.EnforceEavValidationOnStateChange.Value;
        }
    }
}
