using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Provides helpers for resolving button titles in picker dialogs.
/// </summary>
/// <remarks>
/// The resolver supports two title strategies:
/// 
/// <list type="number">
/// <item>
/// Common-parent collapsing  
/// For hierarchical entities, when every selected item shares a common materialized path,
/// the resolver displays the name of the entity located at that common path.
/// </item>
/// <item>
/// Single-value reduction  
/// Otherwise, when only one distinct value remains after duplicate/name filtering,
/// that name is returned. If more than one value remains, the count followed by the
/// multiple selection title is returned. Otherwise, the empty selection value is returned.
/// </item>
/// 
/// </list>
/// </remarks>
public static class PickerTitleResolver
{
    /// <summary>
    /// Resolves the button title for a picker.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <param name="emptyTitle">Title shown when the selection is empty.</param>
    /// <param name="multipleSelectionTitle">Value shown when multiple incompatible selections exist.</param>
    public static async Task<string> GetButtonTitle<TEntity>(
        DataContext dc,
        ISet<long> selectedIds,
        string emptyTitle,
        string multipleSelectionTitle,
        bool checkDuplicateNames = false,
        CancellationToken ct = default) where TEntity : DataEntity
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(selectedIds);

        // Blank titles are replaced up front so that every return path yields a non-empty caption.
        if (string.IsNullOrWhiteSpace(emptyTitle))
        {
            emptyTitle = AppResources.Unknown;
        }

        if (string.IsNullOrWhiteSpace(multipleSelectionTitle))
        {
            multipleSelectionTitle = AppResources.Unknown;
        }

        if (!selectedIds.Any())
        {
            return emptyTitle;
        }

        // In this branch, selections that all resolve to one distinct name are shown as that
        // single name instead of a count. Names are compared by the database's own distinct
        // semantics.
        if (checkDuplicateNames)
        {
            var names = await GetDataEntityDistinctNamesAsync<TEntity>(
                dc,
                selectedIds,
                ct);

            // A count above one here is the number of distinct names, not the number of selected
            // ids. For example, five ids that share two names produce "2 " followed by the
            // multiple selection title.
            if (names.Count > 1)
            {
                return $"{names.Count} {multipleSelectionTitle}";
            }

            // No names are returned when the entity type implements neither IUserInfo nor INamed,
            // or when no selected row exists; either case falls back to the empty title.
            var dupName = names.FirstOrDefault();

            return string.IsNullOrWhiteSpace(dupName)
                ? emptyTitle
                : dupName;
        }

        // Without the duplicate-name check, the title for several ids is always a count; names are
        // never looked up.
        if (selectedIds.Count > 1)
        {
            return $"{selectedIds.Count} {multipleSelectionTitle}";
        }

        var name = await GetDataEntityNameAsync<TEntity>(
            dc,
            selectedIds.First(),
            ct);

        return string.IsNullOrWhiteSpace(name)
            ? emptyTitle
            : name;
    }

    /// <summary>
    /// Resolves the button title for a picker over hierarchical objects.
    /// 
    /// Behavior:
    /// - Empty selection => emptyTitle
    /// - Single selection => that name
    /// - Multiple selections sharing a common materialized path => name of the entity at that path
    /// - Otherwise => "N selected"
    /// </summary>
    public static async Task<string> GetHierarchicalButtonTitle<TEntity>(
        DataContext dc,
        ISet<long> selectedIds,
        string emptyTitle,
        string multipleSelectionTitle,
        CancellationToken ct = default) where TEntity : HierarchicalObject<TEntity>
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(selectedIds);

        if (string.IsNullOrWhiteSpace(emptyTitle))
        {
            emptyTitle = AppResources.Unknown;
        }

        if (string.IsNullOrWhiteSpace(multipleSelectionTitle))
        {
            multipleSelectionTitle = AppResources.Unknown;
        }

        if (selectedIds.Count == 0)
        {
            return emptyTitle;
        }

        // A single selection is shown by name even if the entity is disabled or has no path,
        // because the name lookup does not filter on either.
        if (selectedIds.Count == 1)
        {
            var name = await GetDataEntityNameAsync<TEntity>(
                dc,
                selectedIds.First(),
                ct);

            return string.IsNullOrWhiteSpace(name)
                ? emptyTitle
                : name;
        }

        var materializedPaths = await dc.Set<TEntity>()
            .Where(it =>
                !it.Disabled &&
                it.MaterializedPath != null &&
                it.MaterializedPath.Path != null &&
                selectedIds.Contains(it.Id))
            .Select(it => it.MaterializedPath.Path)
            .ToListAsync(ct);

        // Any selected id that is disabled, has no path or is missing from the table drops out of
        // the query, so a count mismatch means the group cannot be collapsed; the count label is
        // used rather than a path from a partial set.
        if (materializedPaths.Count != selectedIds.Count)
        {
            return $"{selectedIds.Count} {multipleSelectionTitle}";
        }

        // The common path is rebuilt from segments as "/a/b/". For "/1/4/7/" and "/1/4/9/" it is
        // "/1/4/", so the title shows the name of the entity at "/1/4/".
        var commonMaterializedPath = ResolveCommonMaterializedPath(materializedPaths);

        if (string.IsNullOrWhiteSpace(commonMaterializedPath))
        {
            return $"{selectedIds.Count} {multipleSelectionTitle}";
        }

        // Stored paths may or may not end with a slash, so both forms are matched. For example, a
        // common path of "/1/4/" also matches a row stored as "/1/4".
        var commonMaterializedPathWithoutTrailingSlash = commonMaterializedPath.TrimEnd('/');

        var joinedNames = await dc.Set<TEntity>()
            .Where(it =>
                !it.Disabled &&
                it.MaterializedPath != null &&
                it.MaterializedPath.Path != null &&
                (it.MaterializedPath.Path == commonMaterializedPath ||
                 it.MaterializedPath.Path == commonMaterializedPathWithoutTrailingSlash))
            .Select(it => it.Name)
            .FirstOrDefaultAsync(ct);

        // If no enabled entity sits at the common path, the title falls back to the count label
        // rather than the empty title.
        return string.IsNullOrWhiteSpace(joinedNames)
            ? $"{selectedIds.Count} {multipleSelectionTitle}"
            : joinedNames;
    }

        /// <summary>
    /// Resolves a display name for a single non-hierarchical entity.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <param name="dc">Database context.</param>
    /// <param name="id">Entity identifier.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The entity name.</returns>
    private static async Task<string?> GetDataEntityNameAsync<TEntity>(
        DbContext dc,
        long id,
        CancellationToken ct)
        where TEntity : DataEntity
    {
        IQueryable<TEntity> items = dc.Set<TEntity>()
            .Where(it => it.Id == id);

        // IUserInfo is checked before INamed, so a type that implements both is shown by its full
        // name.
        if (typeof(IUserInfo).IsAssignableFrom(typeof(TEntity)))
        {
            return await items
                .Cast<IUserInfo>()
                .Select(it => it.FullName)
                .FirstOrDefaultAsync(ct);
        }

        if (typeof(INamed).IsAssignableFrom(typeof(TEntity)))
        {
            return await items
                .Cast<INamed>()
                .Select(it => it.Name)
                .FirstOrDefaultAsync(ct);
        }

        // Entity types without a known name interface have no display name, so the caller shows
        // the empty title.
        return null;
    }

    /// <summary>
    /// Retrieves distinct entity names for a set of identifiers.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <param name="dc">Database context.</param>
    /// <param name="ids">Entity identifiers.</param>
    /// <param name="ct">Cancellation token.</param>
    private static async Task<List<string>> GetDataEntityDistinctNamesAsync<TEntity>(
        DbContext dc,
        ICollection<long> ids,
        CancellationToken ct)
        where TEntity : DataEntity
    {
        IQueryable<TEntity> items = dc.Set<TEntity>()
            .Where(it => ids.Contains(it.Id));

        if (typeof(IUserInfo).IsAssignableFrom(typeof(TEntity)))
        {
            return await items
                .Cast<IUserInfo>()
                .Select(it => it.FullName)
                .Distinct()
                .ToListAsync(ct);
        }

        if (typeof(INamed).IsAssignableFrom(typeof(TEntity)))
        {
            return await items
                .Cast<INamed>()
                .Select(it => it.Name)
                .Distinct()
                .ToListAsync(ct);
        }

        return [];
    }

    /// <summary>
    /// Resolves the deepest materialized path shared by all supplied paths.
    /// </summary>
    private static string? ResolveCommonMaterializedPath(
        IReadOnlyList<string> materializedPaths)
    {
        if (materializedPaths == null || materializedPaths.Count == 0)
        {
            return null;
        }

        string[] firstSegments = GetMaterializedPathSegments(materializedPaths[0]);

        // A path made only of slashes or whitespace has no segments, so no common ancestor can be
        // formed.
        if (firstSegments.Length == 0)
        {
            return null;
        }

        int commonSegmentCount = firstSegments.Length;

        for (int pathIndex = 1; pathIndex < materializedPaths.Count; pathIndex++)
        {
            string[] pathSegments = GetMaterializedPathSegments(materializedPaths[pathIndex]);
            // This bound keeps the index inside both arrays when one path is shorter than the
            // current common prefix.
            int comparableSegmentCount = Math.Min(commonSegmentCount, pathSegments.Length);
            int segmentIndex = 0;

            while (segmentIndex < comparableSegmentCount)
            {
                if (!string.Equals(
                    firstSegments[segmentIndex],
                    pathSegments[segmentIndex],
                    StringComparison.Ordinal))
                {
                    break;
                }

                segmentIndex++;
            }

            // The shared prefix can only shrink as each path is compared, and segments are
            // compared ordinally, so "10" and "1" never match.
            commonSegmentCount = segmentIndex;

            // When no leading segment is shared, the comparison stops early, because no later path
            // can restore a common prefix.
            if (commonSegmentCount == 0)
            {
                return null;
            }
        }

        return commonSegmentCount == 0
            ? null
            : "/" + string.Join("/", firstSegments.Take(commonSegmentCount)) + "/";
    }

    /// <summary>
    /// Splits a materialized path into non-empty path segments.
    /// </summary>
    private static string[] GetMaterializedPathSegments(string materializedPath)
    {
        // Leading, trailing and doubled slashes yield no empty segments, so "/1//4/" splits into
        // "1" and "4".
        return string.IsNullOrWhiteSpace(materializedPath)
            ? []
            : materializedPath.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>
    /// Resolves the name of the first enabled hierarchical entity among the supplied ones,
    /// ordered by materialized path.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <param name="dc">Database context.</param>
    /// <param name="ids">Entity identifiers.</param>
    /// <param name="ct">Cancellation token.</param>
    private static async Task<string?> GetRootHierarchicalEntityNameAsync<TEntity>(
        DbContext dc,
        ICollection<long> ids, 
        CancellationToken ct)
        where TEntity : HierarchicalObject<TEntity>
    {
        // A null set passes this check and reaches the query; the surrounding catch turns any
        // failure there into null.
        if (ids?.Count == 0)
        {
            return null;
        }

        try
        {
            // Ordering by the path string puts an ancestor before its descendants, since a prefix
            // sorts first. This ordering is lexical, so "/10/" sorts before "/2/".
            return await dc.Set<TEntity>()
                .Where(it => !it.Disabled && ids.Contains(it.Id) && it.MaterializedPath != null && it.MaterializedPath.Path != null)
                .OrderBy(it => it.MaterializedPath.Path)
                .Select(it => it.Name)
                .FirstOrDefaultAsync(ct);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Resolves a display name for a hierarchical entity selection.
    /// </summary>
    /// <typeparam name="TEntity">Entity type.</typeparam>
    /// <param name="dc">Database context.</param>
    /// <param name="selectedIds">Entity identifiers.</param>
    /// <param name="defaultName">Name returned when no name can be resolved.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The hierarchical entity name.</returns>
    public static async Task<string> GetHierarchicalEntityName<TEntity>(
        DataContext dc,
        ISet<long> selectedIds,
        string defaultName,
        CancellationToken ct = default) 
        where TEntity : HierarchicalObject<TEntity>
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(selectedIds);

        if (string.IsNullOrWhiteSpace(defaultName))
        {
            defaultName = AppResources.Unknown;
        }

        try
        {
            if (!selectedIds.Any())
            {
                return defaultName;
            }

            var name = await GetRootHierarchicalEntityNameAsync<TEntity>(dc, selectedIds, ct);

            // Whitespace-only names count as unresolved and fall back to the default name.
            return string.IsNullOrWhiteSpace(name) == false ? name : defaultName;
        }
        catch (Exception)
        {
            return defaultName;
        }
    }
}
