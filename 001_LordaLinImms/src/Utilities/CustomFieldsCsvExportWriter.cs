/*
 * Writes exportable items as CSV rows whose leading columns come from the first item's class and
 * whose trailing columns are the custom field attributes found on any item. Those attributes are
 * loaded from the database, sorted by name, and dropped when the session user lacks read
 * permission. The kept order fixes both the header names and the position of each row's values.
 * Each row's values for one attribute are rendered through the file manager and joined into one
 * cell.
 */
using CsvHelper;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public sealed class CustomFieldsCsvExportWriter : CsvExportWriter
{
    public CustomFieldsCsvExportWriter(IHasUserSession hasUserSession, IFileManager fileManager,
                                       IDataActionExecutor dataActionExecutor) : base(hasUserSession, dataActionExecutor)
    {
        // A null file manager fails construction with ArgumentNullException.
        this.fileManager = fileManager ?? throw new ArgumentNullException(nameof(fileManager));
    }

    protected override async Task WriteRecordsAsync(IWriter csvWriter, ICollection<BaseExportableItemModel> items,
                                                    CancellationToken ct)
    {
        // Items must be non-empty, since First throws otherwise, and every item is written against
        // the first item's type header.
        Type classType = items.First().GetType();
        HashSet<long> headerIds = GetCustomFieldsAttributeIds(items);
        // Loaded without tracking and with ReadPermission included, because the permission filter
        // below reads it.
        List<EavAttribute> attributeList = await DataActionExecutor.Run<List<EavAttribute>>(async (dc, ct) =>
                                                                                                {
                                                                                                    return await dc.Set<EavAttribute>().Include(it => it.ReadPermission)
                                                                                                                   .Where(it => headerIds.Contains(it.Id))
                                                                                                                   .OrderBy(it => it.Name)
                                                                                                                   .AsNoTracking()
                                                                                                                   .ToListAsync(ct);
                                                                                                }, ct);

        csvWriter.WriteHeader(classType);

        User? user =
            await DataActionExecutor.Run((dc, ct) => dc.GetUserForSyncIdAsync(HasUserSession.UserSession.UserId, ct), ct);
        // Without a user for the session, only the class header is written; no custom field names
        // or item rows follow.
        if (user == null)
        {
            return;
        }

        // Attributes that need no permission are always exported; the rest need a non-null
        // ReadPermission entity that the user may read.
        attributeList = attributeList.Where(it =>
                                            {
                                                if (!it.RequiresPermission)
                                                {
                                                    return true;
                                                }

                                                return it.ReadPermission.Entity != null
                                                       && user.HasPermission(it.ReadPermission.Entity, PermissionMode.Read);
                                            }).ToList();
        foreach (EavAttribute attribute in attributeList)
        {
            csvWriter.WriteField(attribute.Name);
        }

        // Ends the header row, after the class columns and the custom field names.
        await csvWriter.NextRecordAsync();

        // Keeps the name order so each row's cells line up with the header names written above.
        List<long> orderedIds = attributeList.Select(it => it.Id).ToList();
        Dictionary<long, EavAttribute> attributesDict = attributeList.ToDictionary(it => it.Id);
        foreach (BaseExportableItemModel model in items)
        {
            csvWriter.WriteRecord<object>(model);
            // Appends one cell per kept attribute after the model's own fields; attributes the
            // user cannot read never reach this loop.
            foreach (string template in GetCustomFields(orderedIds, model.CustomFields, attributesDict))
            {
                csvWriter.WriteField(template);
            }

            await csvWriter.NextRecordAsync();
        }
    }

    /// <summary>
    /// Buckets values by AttributeId, skipping values without one, then yields one string per
    /// header id. For example, two values for attribute 5 rendering as x and y give the cell "x,
    /// y". The lookup into attributesDict cannot miss, because the header ids and the dictionary
    /// come from the same attribute list.
    /// </summary>
    private IEnumerable<string> GetCustomFields(IEnumerable<long> headerIds, IEnumerable<IEavValue> values,
                                                IReadOnlyDictionary<long, EavAttribute> attributesDict)
    {
        Dictionary<long, List<IEavValue>> customFieldsByAttributeId = new();
        foreach (var value in values)
        {
            if (!value.AttributeId.HasValue)
            {
                continue;
            }

            if (!customFieldsByAttributeId.TryGetValue(value.AttributeId.Value, out var group))
            {
                group = [];
                customFieldsByAttributeId[value.AttributeId.Value] = group;
            }

            group.Add(value);
        }

        return headerIds.Select(id =>
                                {
                                    // An item with no value for the attribute still gets a cell,
                                    // built from the shared empty list, so columns stay aligned.
                                    IEnumerable<IEavValue> values = customFieldsByAttributeId.TryGetValue(id, out var found)
                                                                        ? found
                                                                        : EmptyCustomFieldValues;
                                    return string.Join(", ", values.CustomFieldValues(attributesDict[id], fileManager)
                                                                   .Select(it => it.StringValue()));
                                });
    }

    private static HashSet<long> GetCustomFieldsAttributeIds(IEnumerable<BaseExportableItemModel> items)
    {
        // Distinct attribute ids across all items, ignoring values without an attribute; these
        // bound the attribute query above.
        return items.Where(it => it.CustomFields.Count != 0).SelectMany(it => it.CustomFields).Where(it => it.AttributeId.HasValue)
                    .Select(it => it.AttributeId!.Value).ToHashSet();
    }

    private static readonly IReadOnlyList<IEavValue> EmptyCustomFieldValues = [];

    private readonly IFileManager fileManager;
}

public sealed class CustomFieldValueFileDataNullException : Exception
{
    public CustomFieldValueFileDataNullException(string message) : base(message)
    {
    }
}
