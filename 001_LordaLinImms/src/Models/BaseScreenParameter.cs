/*
 * Describes the state a screen is opened with: device container, sidebar selection, sort order,
 * filter sets, calendar filters, scroll position and last visit. It is marked for data-contract
 * serialization and can be reset, compared and cloned. IsEqual compares runtime type, device
 * container, optionally the Filters and LocalFilters sets, and calendar filters. A non-empty Uuid
 * marks the parameter as a favorite, and IsAccessible is a reactive flag that subclasses may
 * recompute against a DbContext. The extension class clones values through
 * ScreenParameterJsonSerializer and turns a Filters key's values into ids via IdToSyncIdConverter.
 */
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models
{
    [DataContract]
    public partial class BaseScreenParameter : ReactiveViewModelBackStackParameter
    {
        /// <summary>
        /// Guid.Empty means not a favorite; any other value marks the parameter as a favorite and
        /// is serialized with it.
        /// </summary>
        [Reactive] [DataMember] private Guid uuid;
        [DataMember] public DeviceContainer DeviceContainer { get; set; }
        [DataMember] public long? SidebarId { get; set; }
        public sealed class SortItem
        {
            public string Name { get; init; }
            /// <summary>
            /// Defaults to true when an initializer leaves it unset.
            /// </summary>
            public bool Ascending { get; init; } = true;
        }

        [DataMember] public SortItem Sorting { get; set; }

        private IDictionary<string, ISet<long>> filters = new Dictionary<string, ISet<long>>();

        [DataMember]
        public IDictionary<string, ISet<long>> Filters
        {
            // The getter replaces a null field with an empty dictionary and the setter stores an
            // empty one for null, so Filters is never null and the Count and Clear calls below
            // need no null check.
            get => filters ??= new Dictionary<string, ISet<long>>();
            set => filters = value ?? new Dictionary<string, ISet<long>>();
        }

        private IDictionary<string, ISet<long>> localFilters = new Dictionary<string, ISet<long>>();

        [DataMember]
        public IDictionary<string, ISet<long>> LocalFilters
        {
            // Same never-null rule as Filters, kept as a separate set of filters per key.
            get => localFilters ??= new Dictionary<string, ISet<long>>();
            set => localFilters = value ?? new Dictionary<string, ISet<long>>();
        }

        [DataMember] [Reactive] private string name;
        /// <summary>
        /// Null means no calendar filters; AreEqualCalendarFilters treats two nulls as equal.
        /// </summary>
        [DataMember] public CalendarFiltersModel CalendarFilters { get; set; } = null;

        public enum CalendarObjectType
        {
            Unknown, Activity, Case, WorkTicket, UnscheduledBlock
        }
        [DataMember]
        public CalendarObjectType CalendarObject { get; set; } = CalendarObjectType.Unknown;
        [JsonIgnore]
        public bool ShouldOpenSidebar { get; set; } = true;
        [DataMember] public int ScrollPosition { get; set; }
        [DataMember] public DateTime LastVisit { get; set; } = DateTime.Now;
        /// <summary>
        /// These two flags are excluded from both data-contract and JSON serialization, so
        /// serialized copies do not carry them.
        /// </summary>
        [IgnoreDataMember] [JsonIgnore] public bool NavigatedFromHomeScreen { get; set; }
        [IgnoreDataMember] [JsonIgnore] public bool IsTransientScreenParameter { get; set; }

        /// <summary>
        /// Starts accessible until UpdateAccessibility says otherwise.
        /// </summary>
        [Reactive] [DataMember] private bool isAccessible = true;
#pragma warning disable CS0419 // Ambiguous reference in cref attribute
        /// <inheritdoc cref="ReactiveViewModelBackStackParameter.ResetToDefault" />
        public virtual void ResetToDefault()
        {
            // Reset leaves Uuid, Name, DeviceContainer, CalendarObject and IsAccessible untouched,
            // so a favorite stays a favorite after reset.
            ScrollPosition = 0;
            LastVisit = DateTime.Now;
            SidebarId = null;
            Sorting = null;
            // Clearing in place keeps the same dictionary instances for anyone already holding
            // them.
            Filters.Clear();
            LocalFilters.Clear();
            CalendarFilters = null;
        }
#pragma warning restore CS0419 // Ambiguous reference in cref attribute

        /// <summary>
        /// The base version ignores the context and token and just stores the flag; overrides can
        /// check their entities with the helpers below before setting it.
        /// </summary>
        public virtual Task UpdateAccessibility(DbContext dc, bool systemAccessible, CancellationToken ct = default)
        {
            IsAccessible = systemAccessible;
            return Task.CompletedTask;
        }

        public void UpdateAccessibility(bool systemAccessible = true)
        {
            IsAccessible = systemAccessible;
        }

        /// <summary>
        /// A null syncId is compared inside the query rather than short-circuiting to false.
        /// </summary>
        public static Task<bool> EntityExistsBySyncIdAsync<TEntity>(DbContext dc, long? syncId, CancellationToken ct) where TEntity : Data.DataEntity
        {
            return dc.Set<TEntity>().AnyAsync(it => it.SyncId == syncId, ct);
        }

        /// <summary>
        /// Despite the parameter name, this matches against the local Id column, not SyncId.
        /// </summary>
        public static Task<bool> EntityExistsByIdAsync<TEntity>(DbContext dc, long syncId, CancellationToken ct) where TEntity : Data.DataEntity
        {
            return dc.Set<TEntity>().AnyAsync(it => it.Id == syncId, ct);
        }

        /// <summary>
        /// Only type, DeviceContainer, filters and calendar filters take part. Sorting,
        /// ScrollPosition, LastVisit, Name and Uuid are ignored, so a favorite and a non-favorite
        /// with the same filters compare equal.
        /// </summary>
        public virtual bool IsEqual(BaseScreenParameter other, bool includeFilters = true, bool useLocalFilters = false)
        {
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            // The exact-type check means a subclass instance never equals a base instance, even
            // when all their data matches.
            if (other == null || GetType() != other.GetType() || DeviceContainer != other.DeviceContainer)
            {
                return false;
            }

            if (includeFilters)
            {
                if (!AreEqualFilters(other, useLocalFilters))
                {
                    return false;
                }
            }

            return AreEqualCalendarFilters(other);
        }

        private bool AreEqualFilters(BaseScreenParameter other, bool useLocalFilters)
        {
            // LocalFilters are never compared alone; useLocalFilters only adds them on top of the
            // Filters comparison.
            if (!useLocalFilters)
            {
                return AreEqualFilterSyncIds(other);
            }
            return AreEqualFilterSyncIds(other) && AreEqualFilterIds(other);
        }

        private bool AreEqualFilterSyncIds(BaseScreenParameter other)
        {
            // An equal count plus every key of this dictionary being present in the other means
            // both key sets are identical.
            if (Filters.Count != other.Filters.Count)
            {
                return false;
            }

            foreach (var kvp in Filters)
            {
                if (!other.Filters.ContainsKey(kvp.Key))
                {
                    return false;
                }

                // SetEquals ignores order, so {1,2} and {2,1} under the same key are equal.
                if (!kvp.Value.SetEquals(other.Filters.GetOrDefault(kvp.Key, _ => new HashSet<long>())))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AreEqualFilterIds(BaseScreenParameter other)
        {
            if (LocalFilters.Count != other.LocalFilters.Count)
            {
                return false;
            }

            foreach (var kvp in LocalFilters)
            {
                if (!other.LocalFilters.ContainsKey(kvp.Key))
                {
                    return false;
                }

                if (!kvp.Value.SetEquals(other.LocalFilters.GetOrDefault(kvp.Key, _ => new HashSet<long>())))
                {
                    return false;
                }
            }

            return true;
        }

        private bool AreEqualCalendarFilters(BaseScreenParameter other)
        {
            // Equal when both are null, unequal when only one is null, otherwise decided by
            // CalendarFiltersModel.Equals.
            return (CalendarFilters == null && other.CalendarFilters == null) || (CalendarFilters != null && other.CalendarFilters != null && CalendarFilters.Equals(other.CalendarFilters));
        }

        public bool IsFavorite()
        {
            return HasUuid();
        }

        /// <summary>
        /// Each call generates a fresh Guid, so re-marking an existing favorite changes its Uuid.
        /// </summary>
        public void AddFavoriteMark()
        {
            GenerateUuid();
        }

        /// <summary>
        /// Passing Guid.Empty here leaves the parameter unmarked, the same as RemoveFavoriteMark.
        /// </summary>
        public void AddFavoriteMark(Guid uuid)
        {
            Uuid = uuid;
        }

        public void RemoveFavoriteMark()
        {
            ClearUuid();
        }

        private bool HasUuid()
        {
            return Uuid != Guid.Empty;
        }

        private void GenerateUuid()
        {
            Uuid = Guid.NewGuid();
        }

        private void ClearUuid()
        {
            Uuid = Guid.Empty;
        }

        public void RefreshDeviceContainer(long? validSystemId = null, long? validDrawingId = null)
        {
            // Requires a non-null DeviceContainer. A new container copies every field, replacing
            // SystemId and DrawingId only when arguments are given. For example, (5, null) yields
            // SystemId 5 with the old DrawingId, and SystemSyncId is not changed.
            DeviceContainer = new(validSystemId ?? DeviceContainer.SystemId, DeviceContainer.SystemSyncId, DeviceContainer.SystemName,
                      DeviceContainer.HasDrawings, validDrawingId ?? DeviceContainer.DrawingId, DeviceContainer.DrawingSyncId, DeviceContainer.DrawingName,
                      DeviceContainer.AllowDefaultSystem);
        }
    }

    public static class BaseScreenParameterExtensions
    {
        public static T Clone<T>(this T source)
        {
            return ScreenParameterJsonSerializer.Clone(source);
        }

        public static async Task<HashSet<long>> GetIdsForKey<TEntity>(this BaseScreenParameter source, DbContext dc, string key, CancellationToken ct) where TEntity : Data.DataEntity
        {
            // A missing key passes an empty set to the converter; the result is materialized into
            // a new HashSet.
            return (await IdToSyncIdConverter.GetIds<TEntity>(dc, source.Filters.GetOrDefault(key, _ => new HashSet<long>()), ct)).ToHashSet();
        }
    }
}
