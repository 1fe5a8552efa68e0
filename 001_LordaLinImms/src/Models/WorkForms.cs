/*
 * Holds the settings for saving a PDF form's fields into device and case custom fields, with
 * GetFormFieldMap grouping the per-field configurations by form field name.
 */
using System.Collections.Generic;
using System.Linq;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

/// <summary>
/// Save data for PDF custom field forms.
/// </summary>
public sealed class CustomFieldFormSaveData
{
    public EntityCustomFieldsModel DeviceCustomFieldsModel { get; set; }

    public EntityCustomFieldsModel CaseCustomFieldsModel { get; set; }

    public PdfFormSaveData PdfFormSaveData { get; set; }

    public IList<CustomFieldSaveConfiguration> FieldSaveConfigurations { get; set; }

    public IDictionary<string, IList<string>> GetFormFieldMap()
    {
        // Returns null, not an empty dictionary, when there are no configurations.
        if (FieldSaveConfigurations == null || !FieldSaveConfigurations.Any())
            return null;

        var result = new Dictionary<string, IList<string>>();
        // Configurations that share a form field name add to one list, in list order; for example,
        // (A→X), (A→Y) and (B→Z) give {A: [X, Y], B: [Z]}.
        foreach (var config in FieldSaveConfigurations)
            result.GetOrAdd(config.FormFieldName, _ => new List<string>())
                .Add(config.CustomFieldName);

        return result;
    }
}

public sealed class CustomFieldSaveConfiguration
{
    public string CustomFieldName { get; set; }

    public string FormFieldName { get; set; }

    public CustomFieldEntityType EntityType { get; set; }
}

public sealed class PdfFormSaveData
{
    public string AttributeName { get; set; }

    public CustomFieldFormSaveType FormSaveType { get; set; }
}
