/*
 * Drives a hierarchical symptom picker. For the level under ParentId it loads symptoms, turns them
 * into PickerItems with child counts, selection state and a one-line description, and narrows
 * everything by the search text when one is set. SetParameter stores the category and the filter
 * flag, and Initialize then uses them to preload the category's symptom ids and an id-to-name map.
 * Each listing or refresh first builds an IdTree from a materialized-path prefix query under the
 * current parent. With search text, that tree and the selection id set keep only matching symptoms
 * and their ancestors, which a character trie over the paths finds.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.ViewModels
{
    public partial class SymptomPickerListViewModel : ItemHierarchicalPickerListViewModel
    {
        /// <summary>
        /// Options for this picker; SetParameter reads them only when the passed parameter is of
        /// this exact type.
        /// </summary>
        public sealed class Parameter : ItemHierarchicalPickerListViewModel.Parameter
        {
            /// <summary>
            /// Zero means no category, and then GetSymptomListAsync lists every symptom of the
            /// level.
            /// </summary>
            public long CategoryId { get; init; }
            /// <summary>
            /// When true, hierarchy queries keep disabled symptoms as well.
            /// </summary>
            public bool BeingUsedInFilter { get; init; }
        }

        /// <summary>
        /// Filled by Initialize; it stays null until then, and GetSymptomListAsync copies it, so
        /// Initialize must run before any listing.
        /// </summary>
        private ICollection<long> srCategorySymptomIds = null!;
        /// <summary>
        /// Only SetParameter assigns this, so it must be called before Initialize for the category
        /// query to use it.
        /// </summary>
        private long categoryId;

        /// <summary>
        /// Maps every symptom id to its name, disabled ones included, so the selected parent's name
        /// needs no query.
        /// </summary>
        private IDictionary<long, string> symptomIdToNameDictionary = null!;

        public SymptomPickerListViewModel(
            IDataActionExecutor dataActionExecutor,
            IViewModelNavigator navigator,
            IAnalyticsManager analyticsManager)
            : base(dataActionExecutor, navigator, analyticsManager)
        {
        }

        public override bool ShowSearch => true;

        /// <summary>
        /// Both preloads run in one DataActionExecutor call before base.Initialize, which may
        /// already ask for items that rely on them.
        /// </summary>
        public override async Task Initialize(CancellationToken ct = default)
        {
            await DataActionExecutor.Run(async (dc, ct) =>
            {
                srCategorySymptomIds = await dc.Set<SRCategorySymptom>()
                    .Where(it => it.CategoryId == categoryId)
                    .Select(it => it.SymptomId)
                    .ToListAsync(ct);

                symptomIdToNameDictionary = await dc.Set<Symptom>()
                    .ToDictionaryAsync(it => it.Id, it => it.Name, ct);

            }, ct);

            await base.Initialize(ct);
        }

        public override void SetParameter(ItemHierarchicalPickerListViewModel.Parameter parameter)
        {
            if (parameter is SymptomPickerListViewModel.Parameter options)
            {
                categoryId = options.CategoryId;
                BeingUsedInFilter = options.BeingUsedInFilter;
            }

            base.SetParameter(parameter);
        }

        protected override Task<string> GetSelectedItemNameAsync(CancellationToken ct)
        {
            // Returns the cached name of the current parent, or an empty string at the top level.
            return Task.FromResult(ParentId.HasValue ? symptomIdToNameDictionary.GetOrDefault(ParentId.Value) : string.Empty)!;
        }

        protected override Task<List<PickerItem>> GetPickerItemsAsync(CancellationToken ct)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                // The tree is built before either branch, because both read descendant ranges from
                // it.
                var idTree = await GetIdTreeAsync(dc, ParentId, ct);

                ct.ThrowIfCancellationRequested();

                // Any non-whitespace search text goes to the search path, so the loop below sees
                // only null, empty or whitespace-only text.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    return await GetPickerItemsForSearchAsync(dc, idTree, ct);
                }

                var symptoms = await GetSymptomListAsync(dc, ct);

                var list = new List<PickerItem>(symptoms.Count);

                bool isSearchTextEmpty = string.IsNullOrEmpty(SearchText);

                foreach (var symptom in symptoms)
                {
                    ct.ThrowIfCancellationRequested();

                    var descendants = idTree.GetDescendantRange(symptom.Id);
                    // As in the search: a symptom loaded without its children gets an empty collection.
                    symptom.Children ??= new List<Symptom>();

                    // With a non-empty text, a symptom is skipped when it has no descendants in
                    // the tree and its name does not start with the text.
                    if (!isSearchTextEmpty && descendants.Count <= 0 && !(symptom.Name?.StartsWith(SearchText) ?? false))
                    {
                        continue;
                    }

                    var pickerItem = GetSymptomPickerItem(descendants, symptom, !isSearchTextEmpty);
                    list.Add(pickerItem);

                    // In single-value mode a parent with children is followed by the extra entry
                    // that ItemForSubItems gives.
                    if (IsSingleValue && pickerItem.ChildrenCount > 0)
                    {
                        list.Add(pickerItem.ItemForSubItems());
                    }
                }

                return list;
            }, ct);
        }

        /// <summary>
        /// Rebuilds one item from fresh data, with Children included so that child counts and
        /// selectability are current.
        /// </summary>
        protected override Task<PickerItem> GetPickerItemAsync(PickerItem pickerItem, CancellationToken ct)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                var idTree = await GetIdTreeAsync(dc, ParentId, ct);

                ct.ThrowIfCancellationRequested();

                var symptom = await dc.Set<Symptom>()
                    .Include(it => it.Children)
                    .AsNoTracking()
                    .FirstOrDefaultAsync(it => it.Id == pickerItem.Id, ct);

                // A symptom that no longer exists leaves the caller's item unchanged.
                if (symptom == null)
                {
                    return pickerItem;
                }

                var descendants = idTree.GetDescendantRange(symptom.Id);

                // Same visibility rule as the listing. StartsWith here uses the default string
                // comparison, while the tree match in GetIdTreeAsync ignores case.
                if (string.IsNullOrEmpty(SearchText) || descendants.Count > 0 || symptom.Name?.StartsWith(SearchText) == true)
                {
                    return GetSymptomPickerItem(descendants, symptom);
                }
                else
                {
                    return pickerItem;
                }

            }, ct);
        }

        protected override Task<long?> GetParentIdAsync(long? id, CancellationToken ct)
        {
            return this.GetParentIdAsync<Symptom>(id, ct);
        }

        protected override Task<bool> CanNavigateToIdAsync(long id, CancellationToken ct)
        {
            // True when at least one enabled symptom has this id as its parent. BeingUsedInFilter
            // is not consulted here.
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                return await dc.Set<Symptom>()
                    .AnyAsync(it => !it.Disabled &&  it.ParentId == id, ct);
            }, ct);
        }

        private PickerItem GetSymptomPickerItem(IdTree.DescendantRange descendants, Symptom symptom, bool forSearch = false)
        {
            // Selection flags come from the base class's summary for this symptom and its
            // descendant range.
            var summary = GetSelectionSummary(descendants, symptom);

            IEnumerable<Symptom> children;
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // While searching, only children inside the filtered descendant range are
                // considered.
                children = symptom.Children.Where(it => descendants.Contains(it.Id));
            }
            else
            {
                children = symptom.Children;
            }

            int childrenCount;
            if (forSearch)
            {
                // The range is treated as holding the symptom itself, so one is subtracted. For
                // example, a range of 4 ids gives 3, and a range of 0 or 1 gives 0.
                childrenCount = descendants.Count == 0 || descendants.Count == 1 && descendants.Contains(symptom.Id)
                    ? 0 
                    : descendants.Count - 1;
            }
            else
            {
                // Outside search, the count is the direct children that pass IsValidItem.
                childrenCount = children.Count(IsValidItem);
            }

            // An item is selectable unless only leaves may be chosen and it has a valid child.
            // Line breaks in the description collapse to single spaces, and a blank description
            // becomes null.
            return new PickerItem(
                symptom.Id,
                ResolvePickerItemName(symptom, summary),
                childrenCount,
                !IsOnlyLeafItemSelectable || !symptom.Children.Any(IsValidItem),
                summary.IsSelected,
                summary.IsParentOnlySelected,
                summary.IsPartialSelected,
                IsSingleValue,
                false,
                description: !string.IsNullOrWhiteSpace(symptom.Description) ? DescriptionLineBreaks().Replace(symptom.Description, " ").Trim() : null
            );
        }

        /// <summary>
        /// Returns null when a parent id is given but no symptom has it, and callers then produce
        /// empty results.
        /// </summary>
        private async Task<IQueryable<Symptom>?> GetHierarchyQueryAsync(DbContext dc, long? parentId, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            // With no parent the prefix is the empty string, so the StartsWith filter below keeps
            // every path.
            var parentPath = parentId.HasValue ? await dc.Set<Symptom>().Where(it => it.Id == parentId.Value).Select(it => it.MaterializedPath.Path).FirstOrDefaultAsync(ct) : string.Empty;

            if (parentPath is null)
            {
                return null;
            }

            // The prefix match keeps the parent's own path as well as those under it. Disabled
            // rows pass only when BeingUsedInFilter is set.
            return dc.Set<Symptom>().NonRefOnly().Where(it => (BeingUsedInFilter || !it.Disabled) && it.MaterializedPath!.Path.StartsWith(parentPath!));
        }

        private async Task<IdTree> GetIdTreeAsync(DbContext dc, long? parentId, CancellationToken ct)
        {
            var queryable = await GetHierarchyQueryAsync(dc, parentId, ct);

            if (queryable == null)
            {
                return IdTree.Empty;
            }

            // Names are read alongside the entries only so the search below can match them in
            // memory.
            var items = await queryable
                .Select(it => new {
                    Name = it.Name,
                    Entry = new IdTree.Entry(it.Id, it.ParentId, it.MaterializedPath.Path)
                })
                .ToArrayAsync(ct);

            // Keeps matching symptoms plus every candidate whose path is a string prefix of a
            // match. With candidates "A", "AB" and "ABC" and a match on "ABC", all three stay.
            if (!string.IsNullOrEmpty(SearchText))
            {
                var ancestorPaths = GetMatchingAncestorPaths(
                    items
                    .Where(it => it.Name != null && it.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                    .Select(it => it.Entry.Path),
                    items.Select(it => it.Entry.Path));

                items = items.Where(it => ancestorPaths.Contains(it.Entry.Path)).ToArray();
            }

            // An unknown parent yields IdTree.Empty above instead of a tree.
            return new IdTree(items.Select(it => it.Entry));
        }

        /// <summary>
        /// Returns the ids under parentId that take part in selection, filtered by the same search
        /// rule as GetIdTreeAsync.
        /// </summary>
        protected override Task<HashSet<long>?> GetSelectionIdsAsync(long? parentId, CancellationToken ct)
        {
            return DataActionExecutor.Run(async (dc, ct) =>
            {
                var queryable = await GetHierarchyQueryAsync(dc, parentId, ct);

                if (queryable == null)
                {
                    // An unknown parent yields an empty set, never null.
                    return new HashSet<long>();
                }

                var items = await queryable
                    .Select(it => new {
                        Id = it.Id,
                        Name = it.Name,
                        Path = it.MaterializedPath.Path
                    })
                    .ToArrayAsync(ct);

                if (!string.IsNullOrEmpty(SearchText))
                {
                    var vAncestorPaths = GetMatchingAncestorPaths(
                        items
                        .Where(it => it.Name != null && it.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                        .Select(it => it.Path),
                        items.Select(it => it.Path));

                    var result = new HashSet<long>();
                    foreach (var id in items.Where(it => vAncestorPaths.Contains(it.Path)).Select(it => it.Id))
                    {
                        result.Add(id);
                    }

                    return result;
                }

                var itemsIdSet = new HashSet<long>();
                foreach (var id in items.Select(it => it.Id))
                {
                    itemsIdSet.Add(id);
                }

                return itemsIdSet;
            }, ct);
        }

        /// <summary>
        /// Builds a trie of all candidate paths once, then walks each match through it, so each
        /// match costs at most its own length. Ordinal comparison keeps the returned paths exactly
        /// as stored.
        /// </summary>
        private static HashSet<string> GetMatchingAncestorPaths(IEnumerable<string> matchingPaths, IEnumerable<string> candidatePaths)
        {
            var prefixLookup = new MaterializedPathPrefixLookup(candidatePaths);
            var ancestorPaths = new HashSet<string>(StringComparer.Ordinal);

            foreach (var matchingPath in matchingPaths)
            {
                prefixLookup.AddPrefixesOf(matchingPath, ancestorPaths);
            }

            return ancestorPaths;
        }

        private async Task<List<PickerItem>> GetPickerItemsForSearchAsync(DataContext dc, IdTree? idTree, CancellationToken ct)
        {
            // Resolves the current parent entity so the search list can be scoped by its id.
            var parent = ParentId.HasValue ? await dc.Set<Symptom>().FirstOrDefaultAsync(it => it.Id == ParentId, ct) : null;
            var symptoms = await GetSymptomListForSearchAsync(dc, parent, ct);

            var list = new List<PickerItem>();

            foreach (var symptom in symptoms)
            {
                // A null tree gives the default range, which is then skipped like any other empty
                // range.
                var descendants = idTree?.GetDescendantRange(symptom.Id) ?? default;
                // Symptoms outside the filtered tree, such as ancestors above the current level,
                // are dropped here.
                if (descendants.Count == 0)
                {
                    continue;
                }

                parent = symptom;

                parent.Children ??= new List<Symptom>();

                var pickerItem = GetSymptomPickerItem(descendants, symptom, true);
                list.Add(pickerItem);

                if (IsSingleValue && pickerItem.ChildrenCount > 0)
                {
                    list.Add(pickerItem.ItemForSubItems());
                }
            }
            return list;
        }

        /// <summary>
        /// Lists the current level's symptoms, restricted to the category's symptoms or to their
        /// ancestors.
        /// </summary>
        private async Task<List<Symptom>> GetSymptomListAsync(DataContext dc, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var queryable = await GetHierarchyQueryAsync(dc, ParentId, ct);
            if (queryable == null)
            {
                return new List<Symptom>();
            }

            // Copied into a HashSet before it is captured in the query. Only a given category
            // (a problem case's) restricts the symptoms to its own; without one every symptom counts.
            var map = new HashSet<long>(srCategorySymptomIds);
            var anyCategory = categoryId == 0;

            var symptoms = await queryable
                .Where(it => anyCategory || map.Contains(it.Id))
                .AsNoTracking()
                .ToListAsync(ct);

            //Add parent symptoms
            var roots = symptoms
                .Where(it => it.ParentId == ParentId)
                .Select(it => it.Id)
                .ToHashSet();

            // Climbs one level per pass, loading enabled parents not already in roots. Each pass
            // adds new ids to roots, so the loop ends once no unseen parent is left. For example,
            // with category symptom C under B under the current parent P, the first pass adds B
            // and the next adds P.
            while (true)
            {
                var parentIds = symptoms.Where(s => s.ParentId.HasValue).Select(s => s.ParentId!.Value).ToHashSet();
                var parents = await dc.Set<Symptom>()
                        .Where(it => !roots.Contains(it.Id) && !it.Disabled && parentIds.Contains(it.Id))
                        .ToListAsync(ct);

                // The parent query ignores BeingUsedInFilter and the path scope, so the climb
                // continues above the current level up to the top.
                if (parents.Count == 0)
                {
                    break;
                }

                foreach (var parent in parents)
                {
                    roots.Add(parent.Id);
                }

                symptoms.AddRange(parents);
            }

            // The result holds only the current level's category symptoms and the ancestors pulled
            // in by the climb at that level. Deeper category symptoms appear only through those
            // ancestors.
            return symptoms
                .Where(it => it.ParentId == ParentId)
                .ToList();
        }

        /// <summary>
        /// Search version of the climb, which keeps every ancestor found and not just those at the
        /// current level.
        /// </summary>
        private async Task<List<Symptom>> GetSymptomListForSearchAsync(DataContext dc, Symptom? parent, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            var queryable = await GetHierarchyQueryAsync(dc, parent?.Id, ct);
            if (queryable == null)
            {
                return new List<Symptom>();
            }

            // Name matching here runs in the database, and disabled symptoms are always excluded
            // whatever BeingUsedInFilter says.
            var symptoms = await queryable
                .Where(it => !it.Disabled && it.Name.Contains(SearchText))
                .AsNoTracking()
                .ToListAsync(ct);

            //Add parent symptoms
            var roots = symptoms
                .Where(it => it.ParentId == parent?.Id)
                .Select(it => it.Id)
                .ToHashSet();

            while (true)
            {
                var parentIds = symptoms.Where(s => s.ParentId.HasValue).Select(s => s.ParentId!.Value).ToHashSet();
                var parents = await dc.Set<Symptom>()
                        .Where(it => !roots.Contains(it.Id) && !it.Disabled && parentIds.Contains(it.Id))
                        .ToListAsync(ct);

                if (parents.Count == 0)
                {
                    break;
                }

                foreach (var parentSymptom in parents)
                {
                    roots.Add(parentSymptom.Id);
                }

                symptoms.AddRange(parents);
            }

            // Keeps the current-level matches plus all climbed ancestors at any depth.
            // GetPickerItemsForSearchAsync later drops those without a descendant range.
            return symptoms
                .Where(it => roots.Contains(it.Id))
                .ToList();
        }

        /// <summary>
        /// Character trie over materialized paths that answers which stored paths are prefixes of a
        /// given path.
        /// </summary>
        private sealed class MaterializedPathPrefixLookup
        {
            private readonly PrefixNode root = new();
            /// <summary>
            /// Null and empty candidate paths cannot be walked, so they are kept apart here.
            /// </summary>
            private readonly HashSet<string> emptyPaths = new(StringComparer.Ordinal);

            public MaterializedPathPrefixLookup(IEnumerable<string> paths)
            {
                foreach (var path in paths)
                {
                    Add(path);
                }
            }

            private void Add(string path)
            {
                // Null also lands in this set, but only an empty string is checked for later.
                if (string.IsNullOrEmpty(path))
                {
                    emptyPaths.Add(path);
                    return;
                }

                var current = root;

                foreach (var character in path)
                {
                    current = current.GetOrAddChild(character);
                }

                // Marks the end node so lookups can report this exact path when a walk passes
                // through it.
                current.Path = path;
                current.HasPath = true;
            }

            public void AddPrefixesOf(string path, HashSet<string> destination)
            {
                // An empty candidate is a prefix of every path, so it is reported for each call,
                // even for an empty path.
                if (emptyPaths.Contains(string.Empty))
                {
                    destination.Add(string.Empty);
                }

                if (string.IsNullOrEmpty(path))
                {
                    return;
                }

                var current = root;

                // Walks the path one character at a time and collects each stored path it passes.
                // With "A" and "AB" stored, "ABC" collects both and stops at 'C' if that has no
                // node.
                foreach (var character in path)
                {
                    if (!current.TryGetChild(character, out current!))
                    {
                        return;
                    }

                    if (current!.HasPath)
                    {
                        destination.Add(current.Path);
                    }
                }
            }

            private sealed class PrefixNode
            {
                /// <summary>
                /// Created on the first child only, so leaf nodes carry no dictionary.
                /// </summary>
                private Dictionary<char, PrefixNode>? children;

                public string? Path { get; set; }

                public bool HasPath { get; set; }

                /// <summary>
                /// Returns false on a leaf without allocating a dictionary.
                /// </summary>
                public bool TryGetChild(char character, out PrefixNode? child)
                {
                    if (children is null)
                    {
                        child = null;
                        return false;
                    }

                    return children.TryGetValue(character, out child);
                }

                /// <summary>
                /// Reuses an existing child so that paths with shared prefixes share nodes.
                /// </summary>
                public PrefixNode GetOrAddChild(char character)
                {
                    children ??= new Dictionary<char, PrefixNode>();

                    if (children.TryGetValue(character, out var child))
                    {
                        return child;
                    }

                    child = new PrefixNode();
                    children.Add(character, child);
                    return child;
                }
            }
        }


        /// <summary>
        /// Matches one or more consecutive CR or LF characters, so a run of line breaks becomes a
        /// single space.
        /// </summary>
        [GeneratedRegex(@"[\r\n]+")]
        private static partial Regex DescriptionLineBreaks();
    }
}
