/*
 * Declares event payload classes for UI, navigation, drawing, sync, calendar and app-lifecycle
 * notifications, each implementing IAppEvent. Every class is sealed and sets its get-only
 * properties once in its constructor. Classes with no properties are pure signals whose type alone
 * carries the meaning. Events that carry collections differ in how they treat input: some copy
 * into new sets, some keep the caller's collection, and some reject or tolerate null, so a
 * consumer should check each constructor before relying on a set's contents.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using SkiaSharp;

namespace LordaLin.Imms.Models;

public sealed class NavigationMenuExpandedEvent : IAppEvent
{
    public NavigationMenuExpandedEvent(bool isExpanded)
    {
        IsExpanded = isExpanded;
    }

    public bool IsExpanded { get; }
}

public sealed class NavigationDrawerStateChangeEvent : IAppEvent
{
    public NavigationDrawerStateChangeEvent(bool isExpanded)
    {
        IsExpanded = isExpanded;
    }

    public bool IsExpanded { get; }
}

public sealed class SynchronizationViewOpenEvent : IAppEvent
{
    public SynchronizationViewOpenEvent(bool isOpen)
    {
        IsOpen = isOpen;
    }

    public bool IsOpen { get; }
}

public sealed class SidebarWidthUpdatedEvent : IAppEvent
{
    public SidebarWidthUpdatedEvent(MainViewSideBarWidth sideBarWidth)
    {
        SideBarWidth = sideBarWidth;
    }

    public MainViewSideBarWidth SideBarWidth { get; }
}

public sealed class UpdatesCreatedEvent : IAppEvent
{
    public IImmutableSet<UpdateActionData> UpdateActionData { get; }

    /// <summary>
    /// The params collection lets callers pass items one by one or an existing sequence. A null
    /// sequence throws ArgumentNullException. ToImmutableHashSet drops duplicates under the element
    /// type's default equality, so passing the same instance twice yields a one-element set, and
    /// later changes to the source sequence cannot affect the stored set.
    /// </summary>
    public UpdatesCreatedEvent(params IEnumerable<UpdateActionData> updateActionData)
    {
        UpdateActionData = updateActionData?.ToImmutableHashSet() ?? throw new ArgumentNullException(nameof(updateActionData));
    }
}

public sealed class ThumbnailsCreatedEvent : IAppEvent
{
    /// <summary>
    /// Null when the constructor receives null, which is different from an empty set, so readers
    /// must handle both cases.
    /// </summary>
    public IImmutableSet<long>? FileMetaDataIds { get; }

    public ThumbnailsCreatedEvent(IEnumerable<long>? fileMetaDataIds)
    {
        // Copies into an immutable set and collapses duplicates: ids 5, 5, 7 give the two-element
        // set {5, 7}.
        FileMetaDataIds = fileMetaDataIds?.ToImmutableHashSet();
    }
}

/// <summary>
/// Carries no data; publishing an instance is the whole signal, as with the other property-less
/// event classes in this file.
/// </summary>
public sealed class FileProcessStartedEvent : IAppEvent
{
}

public sealed class FileProcessCompletedEvent : IAppEvent
{
}

public sealed class DrawingSavedEvent : IAppEvent
{
    public long DrawingId { get; }

    public DrawingSavedEvent(long drawingId)
    {
        DrawingId = drawingId;
    }
}

public sealed class DrawingParsedEvent : IAppEvent
{
    public DrawingParsedEvent(long drawingId)
    {
        DrawingId = drawingId;
    }

    public long DrawingId { get; }
}

public sealed class DrawingViewportChangedEvent : IAppEvent
{
    /// <summary>
    /// SKRect is a value type, so the stored viewport is a copy that later edits to the caller's
    /// rectangle do not change.
    /// </summary>
    public DrawingViewportChangedEvent(SKRect viewport)
    {
        Viewport = viewport;
    }

    public SKRect Viewport { get; }
}

public sealed class DeviceSafetyLockUpdatedEvent : IAppEvent
{
    public long DeviceId { get; }
    /// <summary>
    /// Holds the caller's set itself rather than a copy, and the property type is a mutable
    /// HashSet, so any later Add or Remove on that set shows through this event.
    /// </summary>
    public HashSet<long> DeviceIds { get; }
    public bool LockEnabled { get; }
    public bool IsDownstream { get; }

    /// <summary>
    /// Parameter names differ from the properties they fill: entityDetailsId becomes DeviceId and
    /// customFieldLockEnabled becomes LockEnabled.
    /// </summary>
    public DeviceSafetyLockUpdatedEvent(
        long? entityDetailsId,
        HashSet<long> deviceIds,
        bool customFieldLockEnabled,
        bool isDownstream)
    {
        // A null id is stored as 0, so a reader cannot tell a missing id from an actual id of 0.
        DeviceId = entityDetailsId ?? 0;
        DeviceIds = deviceIds;
        LockEnabled = customFieldLockEnabled;
        IsDownstream = isDownstream;
    }
}

public sealed class DeviceResetSafetyLockEvent : IAppEvent
{
    public DeviceResetSafetyLockEvent()
    {
    }
}

/// <summary>
/// Publish when system or app is in low memory state
/// </summary>
public sealed class LowMemoryEvent : IAppEvent
{
    public LowMemoryEvent()
    {
    }
}

/// <summary>
/// Publish when side bar changed width
/// </summary>
public sealed class MainViewSideBarChangedEvent : IAppEvent
{
    public MainViewSideBarWidth SideBarWidth { get; }

    public MainViewSideBarChangedEvent(MainViewSideBarWidth sideBarWidth)
    {
        SideBarWidth = sideBarWidth;
    }
}

public sealed class EntitySynchronizedEvent : IAppEvent
{
    public UpdateActionObject ActionObject { get; }
    public long EntitySyncId { get; }
    public bool WasDirectRefreshHandled { get; }
    public long? DirectlyHandledEntityId { get; }

    /// <summary>
    /// The last two arguments default to false and null, so a caller that has no direct-refresh
    /// details passes only the action object and the sync id.
    /// </summary>
    public EntitySynchronizedEvent(
        UpdateActionObject actionObject,
        long entitySyncId,
        bool wasDirectRefreshHandled = false,
        long? directlyHandledEntityId = null)
    {
        ActionObject = actionObject;
        EntitySyncId = entitySyncId;
        WasDirectRefreshHandled = wasDirectRefreshHandled;
        DirectlyHandledEntityId = directlyHandledEntityId;
    }
}

public sealed class PmTaskDetailsRefreshStatusEvent : IAppEvent
{
    public ISet<long> PmTaskSyncIds { get; }
    public bool IsRefreshing { get; }

    public PmTaskDetailsRefreshStatusEvent(IEnumerable<long>? pmTaskSyncIds, bool isRefreshing)
    {
        // Null becomes an empty set, so PmTaskSyncIds is never null. Otherwise the ids are copied
        // into a fresh HashSet, which drops duplicates and detaches the event from later changes
        // to the source sequence.
        PmTaskSyncIds = pmTaskSyncIds == null ? new HashSet<long>() : new HashSet<long>(pmTaskSyncIds);
        IsRefreshing = isRefreshing;
    }
}

public sealed class AnalyticsEvent : IAppEvent
{
    public AnalyticsEventData EventData { get; }

    public AnalyticsEvent(AnalyticsEventData eventData)
    {
        EventData = eventData;
    }
}

public sealed class PdfFormDownloadEvent : IAppEvent
{
    public EntityPdfFormModel EntityPdfFormModel { get; }

    public PdfFormDownloadEvent(EntityPdfFormModel entityPdfFormModel)
    {
        EntityPdfFormModel = entityPdfFormModel;
    }
}

public sealed class WorkActivityDisplayEvent : IAppEvent
{
    public WorkActivity WorkActivity { get; }

    public DrawingCustomColoringValueModel? CustomColoringModel { get; }

    public string? Title { get; }

    /// <summary>
    /// The coloring model and title are optional and stay null when omitted.
    /// </summary>
    public WorkActivityDisplayEvent(
        WorkActivity workActivity,
        DrawingCustomColoringValueModel? customColoringModel = null,
        string? title = null)
    {
        WorkActivity = workActivity;
        CustomColoringModel = customColoringModel;
        Title = title;
    }
}

public sealed class CaseFilterDisplayEvent : IAppEvent
{
    public CaseFilterListModel CaseFilterListModel { get; }

    public CaseFilterDisplayEvent(CaseFilterListModel caseFilterListModel)
    {
        CaseFilterListModel = caseFilterListModel;
    }
}

public sealed class CalendarDisplayEvent : IAppEvent
{
    public SelectedCalendar.CalendarType Type { get; }

    public CalendarDisplayEvent(SelectedCalendar.CalendarType type)
    {
        Type = type;
    }
}

public sealed class CalendarTodayDisplayEvent : IAppEvent
{
    public CalendarTodayDisplayEvent()
    {
    }
}

public sealed class CalendarFiltersChangeEvent : IAppEvent
{
    public CalendarFiltersModel CalendarFiltersModel { get; }

    public CalendarFiltersChangeEvent(CalendarFiltersModel calendarFiltersModel)
    {
        CalendarFiltersModel = calendarFiltersModel;
    }
}

public sealed class CalendarToggleAddToFavoritesEvent : IAppEvent
{
    public CalendarToggleAddToFavoritesEvent()
    {
    }
}

public sealed class CalendarSetFavoriteEvent : IAppEvent
{
    public bool IsFavorite { get; }

    public CalendarSetFavoriteEvent(bool isFavorite)
    {
        IsFavorite = isFavorite;
    }
}

public sealed class TaskListModeChangeEvent : IAppEvent
{
}

public sealed class SearchHistoryUpdatedEvent : IAppEvent
{
}

public sealed class ReadyForSearchEvent : IAppEvent
{
}

public sealed class DisplayExportEvent : IAppEvent
{
    public bool IsVisible { get; }

    public DisplayExportEvent(bool isVisible)
    {
        IsVisible = isVisible;
    }
}

public sealed class NavigationPointChangeEvent : IAppEvent
{
    public NavigationPoint NavigationPoint { get; }

    public NavigationPointChangeEvent(NavigationPoint navigationPoint)
    {
        NavigationPoint = navigationPoint;
    }
}

public sealed class ShowDrawingBackOptionsEvent : IAppEvent
{
    public long WorkPackageId { get; }

    public ShowDrawingBackOptionsEvent(long workPackageId)
    {
        WorkPackageId = workPackageId;
    }
}

public sealed class DisplaySideBarEvent : IAppEvent
{
    /// <summary>
    /// Omitting the width leaves SideBarWidth null, which is distinct from any actual width value.
    /// </summary>
    public DisplaySideBarEvent(bool isVisible, MainViewSideBarWidth? sideBarWidth = null)
    {
        IsVisible = isVisible;
        SideBarWidth = sideBarWidth;
    }

    public bool IsVisible { get; }

    public MainViewSideBarWidth? SideBarWidth { get; }
}

public sealed class SearchQueryUpdatedEvent : IAppEvent
{
    public string SearchQuery { get; }

    /// <summary>
    /// The query is stored as passed, without a null check.
    /// </summary>
    public SearchQueryUpdatedEvent(string query)
    {
        SearchQuery = query;
    }
}

public sealed class UpdateListFilterChangeEvent : IAppEvent
{
    public UpdateListFilterChangeEvent()
    {
    }
}

public sealed class ClearSelectionEvent : IAppEvent
{
    public ClearSelectionEvent()
    {
    }
}

public sealed class OpenUriEvent : IAppEvent
{
    /// <summary>
    /// The Uri is stored without a null check.
    /// </summary>
    public OpenUriEvent(Uri uri)
    {
        Uri = uri;
    }

    public Uri Uri { get; }
}

public sealed class HomeScreenViewEvent : IAppEvent
{
    /// <summary>
    /// The trimming annotation on this parameter matches the one on the HomeScreenType property it
    /// is assigned to. The attribute tells the .NET trimmer to keep all members of the passed type,
    /// and a mismatch between parameter and property would produce trimming warnings.
    /// </summary>
    public HomeScreenViewEvent(
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] Type homeScreenType,
        BaseScreenParameter parameter,
        NavigationPoint navigationPoint)
    {
        // Both the type and the parameter throw ArgumentNullException when null; navigationPoint
        // is stored without a check.
        HomeScreenType = homeScreenType ?? throw new ArgumentNullException(nameof(homeScreenType));
        Parameter = parameter ?? throw new ArgumentNullException(nameof(parameter));
        NavigationPoint = navigationPoint;
    }

    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
    public Type HomeScreenType { get; }

    public BaseScreenParameter Parameter { get; }

    public NavigationPoint NavigationPoint { get; }
}

public sealed class ContractDeletionEvent : IAppEvent
{
    public ContractDeletionEvent(
        ICollection<long> contractIds,
        ICollection<long> drawingSyncIds)
    {
        // Null collections throw, but non-null ones are stored as given rather than copied, so the
        // caller's later changes stay visible. Empty collections are accepted.
        ContractIds = contractIds ?? throw new ArgumentNullException(nameof(contractIds));
        DrawingSyncIds = drawingSyncIds ?? throw new ArgumentNullException(nameof(drawingSyncIds));
    }

    public ICollection<long> ContractIds { get; }
    public ICollection<long> DrawingSyncIds { get; }
}

public sealed class NavigationViewAppearedEvent : IAppEvent
{
    public NavigationViewAppearedEvent()
    {
    }
}

public sealed class DisplayHomeScreenEvent : IAppEvent
{
    public DisplayHomeScreenEvent(bool userHasNoContractAccess)
    {
        UserHasNoContractAccess = userHasNoContractAccess;
    }

    public bool UserHasNoContractAccess { get; }
}

public sealed class WhatsNewFileSavedEvent : IAppEvent
{
    /// <summary>
    /// All three values are optional and stored exactly as passed, including null.
    /// </summary>
    public WhatsNewFileSavedEvent(string? appVersion, string? mediaId, string? localPath)
    {
        AppVersion = appVersion;
        MediaId = mediaId;
        LocalPath = localPath;
    }

    public string? AppVersion { get; }
    public string? MediaId { get; }
    public string? LocalPath { get; }
}

public sealed class ProductionCellChangedEvent : IAppEvent
{
    public ProductionCellChangedEvent(ProductionCellModel model)
    {
        Model = model;
    }

    public ProductionCellModel Model { get; }
}

public sealed class LogMemoryEvent : IAppEvent
{
    public LogMemoryEvent()
    {
    }
}

/// <summary>
/// Event to indicate the app is entering the background
/// </summary>
public sealed class EnterBackgroundEvent : IAppEvent
{
    public EnterBackgroundEvent()
    {
    }
}

/// <summary>
/// Event to indicate the app is entering the foreground
/// </summary>
public sealed class EnterForegroundEvent : IAppEvent
{
    public EnterForegroundEvent()
    {
    }
}
