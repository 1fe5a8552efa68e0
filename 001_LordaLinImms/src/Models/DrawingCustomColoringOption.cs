/*
 * Stores the user's chosen drawing coloring mode in the user session store, keyed by the class
 * name. Save drops the custom field whenever the mode is not CustomField, so a stale field never
 * outlives a mode change. Get returns null when nothing has been stored. Title comes from the
 * custom field's attribute name in CustomField mode, and from the enum member's attribute value
 * otherwise.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class DrawingCustomColoringOption
{
    public DrawingCustomColoringType ColoringType { get; set; }
    public DeviceCustomFieldModel? CustomField { get; set; }
    public string? SelectedName { get; set; }

    public void Save(IHasUserSession hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        
        if (ColoringType != DrawingCustomColoringType.CustomField)
        {
            CustomField = null;
        }

        hasUserSession.UserSession.Store.Set(nameof(DrawingCustomColoringOption), this);
    }

    public static DrawingCustomColoringOption? Get(IHasUserSession hasUserSession)
    {
        ArgumentNullException.ThrowIfNull(hasUserSession);
        
        return hasUserSession.UserSession.Store.Get<DrawingCustomColoringOption?>(nameof(DrawingCustomColoringOption), null);
    }
    
    /// <summary>
    /// Falls back to 0 when no custom field is selected, which is always the case after Save in any
    /// other mode.
    /// </summary>
    public long CustomFieldAttributeId => CustomField?.Id ?? 0;
    public string? Title => ColoringType == DrawingCustomColoringType.CustomField
        ? CustomField?.AttributeName
        : ColoringType.GetEnumMemberAttributeValue();
}
