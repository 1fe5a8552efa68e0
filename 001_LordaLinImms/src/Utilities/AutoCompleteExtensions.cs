/*
 * Feeds autocomplete suggestions into an IAutoCompleteProvider from either edited custom field
 * values, keyed by their attribute Uuid, or a plain string map, keyed by prefix plus key. Both
 * overloads add every item first and then call Save once, so each call writes at most one time. A
 * null provider or null input returns before anything is added or saved.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class AutoCompleteExtensions
{
    private static readonly ISet<EavDatatype> AllowedTypes =
        new HashSet<EavDatatype>([EavDatatype.Text, EavDatatype.RichTextHtml,
            EavDatatype.MapAddress, EavDatatype.MapAddressList]);

    public static void PersistSuggestions(this IAutoCompleteProvider autoCompleteProvider,
        IDictionary<CustomFieldGroup, ICollection<CustomField>>? groupTypeMap)
    {
        if (autoCompleteProvider is null || groupTypeMap is null)
            return;

        // Only fields whose attribute has a datatype listed in AllowedTypes take part; a field
        // with no datatype is skipped.
        var validCustomFields = groupTypeMap.Values
            .SelectMany(it => it)
            .Where(it => it.TypeAttributeModel.Attribute.Datatype.HasValue
                && AllowedTypes.Contains(it.TypeAttributeModel.Attribute.Datatype.Value));

        foreach (var validCustomField in validCustomFields)
        {
            var suggestions = validCustomField.Values
                .Where(it => it.IsDirty() && it.HasCurrentValue())
                .Select(it => it.StringValue());
            autoCompleteProvider.AddItems(validCustomField.TypeAttributeModel.Attribute.Uuid, suggestions);
        }

        autoCompleteProvider.Save();
    }

    public static void PersistSuggestions(this IAutoCompleteProvider autoCompleteProvider,
        IDictionary<string, string> fieldMap, string prefix = "")
    {
        if (autoCompleteProvider is null || fieldMap is null)
            return;

        foreach (var (key, value) in fieldMap)
            autoCompleteProvider.AddItems(prefix + key, [value]);

        autoCompleteProvider.Save();
    }
}
