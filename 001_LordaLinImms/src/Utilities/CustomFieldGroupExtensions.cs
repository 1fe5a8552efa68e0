/*
 * Splits a form revision's sections into pages of custom field groups. Each top-level section
 * starts a page that holds it and all its nested subsections, depth-first and ordered by OrderNum
 * at each level. Sections are filtered by an optional device type at every level. Each section is
 * paired with the caller's group of the same Id, or with a new group built from it. Within a page,
 * each group's Parent is then set to the group of its parent section, so groups passed in are
 * modified in place.
 */
using System.Collections.Immutable;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class CustomFieldGroupExtensions
{
    public static IList<IList<CustomFieldGroup>> BuildPageGroups(this IEnumerable<CustomFieldGroup> customFieldGroups,
                                                                 WorkFormNativeRevision revision, DeviceType? deviceType = null)
    {
        ArgumentNullException.ThrowIfNull(customFieldGroups);
        ArgumentNullException.ThrowIfNull(revision);

        // Keyed by Id so each section can find its group; duplicate Ids in the input make
        // ToImmutableDictionary throw an ArgumentException.
        var allGroups = customFieldGroups.ToImmutableDictionary(it => it.Id);
        IList<IList<CustomFieldGroup>> pageGroups = [];
        // Only root sections start pages; a null Sections collection yields no pages at all.
        IEnumerable<WorkFormSection> sections =
            (revision.Sections?.Where(it => it.ParentSection == null) ?? Enumerable.Empty<WorkFormSection>())
                .FilterByDeviceType(deviceType)
                .OrderBy(it => it.OrderNum);
        foreach (WorkFormSection section in sections)
        {
            // The page's root section comes first in this list, followed by its descendants, so
            // groups and childSections share indexes.
            List<WorkFormSection> childSections = section.ChildSections(revision, deviceType).ToList();
            List<CustomFieldGroup> groups = childSections.Select(section =>
                                                                 {
                                                                     CustomFieldGroup? customFieldGroup;
                                                                     return allGroups.TryGetValue(section.Id, out customFieldGroup)
                                                                                ? customFieldGroup
                                                                                : new CustomFieldGroup(section);
                                                                 }).ToList();
            // The first group wins when two share an Id, so duplicates do not throw here.
            Dictionary<long, CustomFieldGroup> groupIds = [];
            foreach (CustomFieldGroup group in groups)
            {
                groupIds.TryAdd(group.Id, group);
            }

            for (int i = 0; i < groups.Count; i++)
            {
                CustomFieldGroup childGroup = groups[i];
                // Parent is null for the page's root section and for any section whose parent
                // group is not on this page; it is overwritten on every call.
                childGroup.Parent = childSections[i].ParentSection?.Id is { } id
                                    && groupIds.TryGetValue(id, out CustomFieldGroup? parentGroup)
                                        ? parentGroup
                                        : null;
            }

            if (groups.Count > 0)
            {
                pageGroups.Add(groups);
            }
        }

        return pageGroups;
    }

    /// <summary>
    /// Returns the section followed by its subsections from the same revision, each expanded
    /// recursively. For example, A with subsections B (OrderNum 2) and C (OrderNum 1), where C
    /// holds D, gives A, C, D, B.
    /// </summary>
    private static IEnumerable<WorkFormSection> ChildSections(this WorkFormSection section, DataEntity revision,
                                                              DeviceType? deviceType)
    {
        List<WorkFormSection> sections = [section];
        (section.SubSections?.Where(it => it.Revision.Id == revision.Id) ?? Enumerable.Empty<WorkFormSection>())
            .FilterByDeviceType(deviceType).OrderBy(it => it.OrderNum).ForAll(it =>
                                                                              {
                                                                                  sections.AddRange(it.ChildSections(revision, deviceType));
                                                                              });
        return sections;
    }

    private static IEnumerable<WorkFormSection> FilterByDeviceType(this IEnumerable<WorkFormSection>? sections,
                                                                   DataEntity? deviceType)
    {
        // A null sequence is treated as empty.
        sections ??= [];

        if (deviceType == null)
        {
            return sections;
        }

        // With a device type given, a section with null or empty DeviceTypes is kept for every
        // device; otherwise one of its entries must match the given Id.
        return sections.Where(it => it.DeviceTypes == null
                                    || it.DeviceTypes.Count == 0
                                    || it.DeviceTypes.Select(x => x.DeviceType.Id)
                                         .Contains(deviceType.Id));
    }
}
