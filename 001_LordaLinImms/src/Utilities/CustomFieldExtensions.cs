/*
 * Groups custom fields for display, detects pending value changes, and collects validation errors.
 * BuildGroupMapping sends each field's type-attribute model through GetCustomFieldGroup to find
 * its group, then sorts each group's fields. ValidateAsync drains ValidateAsyncEnumerable, which
 * awaits each field's own ValidateAsync in turn and passes on only non-blank messages.
 */
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities
{
    public static class CustomFieldExtensions
    {
        public static IDictionary<
            CustomFieldGroup,
            ICollection<CustomField>
        > BuildGroupMapping(
            this IEnumerable<CustomField> customFields,
            bool excludeRestricted = false
        )
        {
            // Maps group Id to the first group instance seen, so every field with that Id lands
            // under one shared dictionary key.
            var groupRegistry = new Dictionary<long, CustomFieldGroup>();
            var groupFieldsMap = new Dictionary<CustomFieldGroup, ICollection<CustomField>>();

            foreach (var customField in customFields)
            {
                var customFieldGroup = GetCustomFieldGroup(customField.TypeAttributeModel);

                CustomFieldGroup existingGroup;
                if (groupRegistry.TryGetValue(customFieldGroup.Id, out existingGroup))
                {
                    customFieldGroup = existingGroup;
                }
                else
                {
                    groupRegistry[customFieldGroup.Id] = customFieldGroup;
                }

                var groupFields = groupFieldsMap.GetOrDefault(
                    customFieldGroup,
                    _ => new List<CustomField>()
                );

                // A forbidden field is skipped, but its group is still stored below, so a group
                // can map to an empty collection.
                if (!excludeRestricted || !customField.IsViewingForbidden)
                {
                    groupFields.Add(customField);
                }

                // Writing the list back records the group even when nothing was added to it.
                groupFieldsMap[customFieldGroup] = groupFields;
            }

            var orderedMapping = new Dictionary<
                CustomFieldGroup,
                ICollection<CustomField>
            >();

            foreach (var (fieldGroup, fields) in groupFieldsMap)
            {
                // Orders fields within a group by the type-attribute order, then the attribute's
                // own order, then its name as a tiebreak, and stores them as an array.
                orderedMapping[fieldGroup] = fields
                    .OrderBy(it => it.TypeAttributeModel.Order)
                    .ThenBy(it => it.TypeAttributeModel.Attribute.Order)
                    .ThenBy(it => it.TypeAttributeModel.Attribute.Name)
                    .ToArray();
            }

            return orderedMapping;
        }

        public static bool HasChanges(this IEnumerable<CustomField> customFields)
        {
            // A pending bulk delete counts as a change even when there are no values.
            if (customFields.Any(it => it.BulkDeletePreviousValues))
            {
                return true;
            }

            // A value counts as changed if it is dirty, deleted, or new while being neither copied
            // nor a default.
            return customFields.SelectMany(it => it.Values).Any(
                it => it.IsDirty() || it.IsDeleted || (!it.IsCopied && it.IsNew && !it.IsDefault)
            );
        }

        public static bool HasChanges(this IList<CustomField> customFields)
        {
            // The cast makes this call bind to the IEnumerable overload rather than back to this
            // method.
            return HasChanges((IEnumerable<CustomField>)customFields);
        }

        public static bool HasChanges(this CustomField customField)
        {
            if (customField.BulkDeletePreviousValues)
            {
                return true;
            }
            return customField.Values.Any(
                it => it.IsDirty() || it.IsDeleted || (!it.IsCopied && it.IsNew && !it.IsDefault)
            );
        }

        public static async Task<IList<string>> ValidateAsync(
            this IEnumerable<CustomField> customFields,
            DbContext dc,
            bool checkRequired = true,
            CancellationToken ct = default
        )
        {
            ArgumentNullException.ThrowIfNull(dc);

            var errors = new List<string>();
            // Fields are validated one after another, and errors keep the field order; an empty
            // list means every field passed.
            await foreach (var error in customFields.ValidateAsyncEnumerable(dc, checkRequired, ct))
            {
                errors.Add(error);
            }
            return errors;
        }

        static CustomFieldGroup GetCustomFieldGroup(
            CustomFieldTypeAttributeModel typeAttributeModel
        )
        {
            // Section takes precedence over the attribute's group; if neither is set, the field
            // goes under a group built with no arguments.
            if (typeAttributeModel.Section != null)
            {
                return new CustomFieldGroup(typeAttributeModel.Section);
            }

            if (typeAttributeModel.Attribute.Group != null)
            {
                return new CustomFieldGroup(typeAttributeModel.Attribute.Group);
            }

            return new CustomFieldGroup();
        }

        private static async IAsyncEnumerable<string> ValidateAsyncEnumerable(
            this IEnumerable<CustomField> customFields,
            DbContext dc,
            bool checkRequired = true,
            [System.Runtime.CompilerServices.EnumeratorCancellation]
            CancellationToken ct = default
        )
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(customFields);
            foreach (var customField in customFields)
            {
                var error = await customField.ValidateAsync(
                    dc,
                    checkRequired,
                    ct
                );
                // A null or whitespace result means the field passed.
                if (!string.IsNullOrWhiteSpace(error))
                {
                    yield return error;
                }
            }
        }
    }
}
