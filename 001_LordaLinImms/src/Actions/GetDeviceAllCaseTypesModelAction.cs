/*
 * Builds the model for a device's case screen: which create-case buttons show and their titles,
 * plus six case sections covering the action's DeviceId and devices whose ParentId is that device.
 * Execute loads the user, instance settings and device, derives the link and create permissions,
 * then awaits each section query one after another on the same DataContext. Each query loads
 * DeviceIssue rows, splits them in memory into LOTO and non-LOTO with LotoCategoryResolver, and
 * hands them to GenerateModel. GenerateModel counts open and closed cases, and the
 * CaseSectionTextOptions passed in decide how the header and the closed-count text are worded. The
 * same two non-LOTO section objects fill both the NonIssue and the NonLoto properties of the
 * model.
 */
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

public sealed class GetDeviceAllCaseTypesModelAction : DeviceAction, IDataAction<DeviceAllCaseTypesModel>
{
    private const string TypeName = nameof(GetDeviceAllCaseTypesModelAction);
    private readonly ILogger logger;
    private readonly IHasUserSession hasUserSession;
    /// <summary>
    /// Category types left out of the non-LOTO case lists in the queries; Problem is here because
    /// problem issues get their own sections.
    /// </summary>
    private readonly HashSet<MaintenanceCategoryType> _excludedNonLotoListTypes;

    /// <summary>
    /// Chooses how GetSectionHeaderWithCounts writes counts: OpenClosed gives the open count and,
    /// only when nonzero, the closed count; Active gives just the active count.
    /// </summary>
    private enum CaseSectionHeaderCountStyle
    {
        OpenClosed,
        Active,
    }

    /// <summary>
    /// Header text, count style, and the formatter that turns the closed count into the text shown
    /// for closed entries.
    /// </summary>
    private sealed record CaseSectionTextOptions(string SectionHeader,
        CaseSectionHeaderCountStyle HeaderCountStyle,
        Func<int, string> ClosedCasesTextFormatter);

    /// <summary>
    /// Throws ArgumentNullException when no session is given, so Execute can use it without checks.
    /// </summary>
    public GetDeviceAllCaseTypesModelAction(IHasUserSession hasUserSession)
    {
        logger = Logging.GetLogger<GetDeviceAllCaseTypesModelAction>();
        this.hasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        _excludedNonLotoListTypes =
        [
            MaintenanceCategoryType.Problem,
            MaintenanceCategoryType.Pm,
            MaintenanceCategoryType.Task
        ];
    }

    /// <summary>
    /// The device may be null, giving a null deviceTypeId, which turns both link flags off; the
    /// create buttons depend only on the categories found.
    /// </summary>
    public async Task<DeviceAllCaseTypesModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        using var scopedLogger = logger.BeginMethodScope();

        var user = await dc.GetUserAsync(hasUserSession, ct);
        var instanceSetting = await dc.GetInstanceSettingAsync(ct);
        var device = await GetDeviceWithDetailsAsync(dc, ct);
        var deviceTypeId = device?.TypeId;
        var canCreateIssue = user.CanCreateIssue(device);
        var linkDeviceTypeIds = await dc.GetLinkDeviceTypeIdsAsync(ct);
        // The property pattern unwraps the nullable type id, so a device without a type can never
        // be linked.
        var canLinkDevice = canCreateIssue && deviceTypeId is { } linkTypeId && linkDeviceTypeIds.Contains(linkTypeId);
        // Turned into a set so the category lookup can test contract membership directly.
        var activeContractIds = (await hasUserSession.GetActiveContractIdsAsync(dc, ct)).ToHashSet();
        var linkPointDeviceTypeIds = await dc.GetLinkPointDeviceTypeIdsAsync(ct);
        // Point linking uses the same create-issue gate, but its type set is the link-point device
        // types.
        var canLinkPoint = canCreateIssue && deviceTypeId is { } pointTypeId && linkPointDeviceTypeIds.Contains(pointTypeId);

        var categoriesIssue = await GetCreateCategoriesAsync(dc, user, activeContractIds, deviceTypeId, ct);
        // LOTO and non-LOTO use complementary predicates with the same settings, so each create
        // category lands in exactly one of the two lists.
        var categoriesLoto = categoriesIssue
            .Where(category => LotoCategoryResolver.IsLotoCategory(category, instanceSetting))
            .ToList();
        var categoriesNonLoto = categoriesIssue
            .Where(category => !LotoCategoryResolver.IsLotoCategory(category, instanceSetting))
            .ToList();

        var deviceIssueCases = await GetDeviceIssueCasesAsync(dc, instanceSetting, ct);
        var relatedIssueCases = await GetRelatedDeviceIssueCasesAsync(dc, instanceSetting, ct);
        var lotoPermits = await GetDeviceLotoCasesAsync(dc, instanceSetting, ct);
        var relatedLotoPermits = await GetRelatedLotoCasesAsync(dc, instanceSetting, ct);
        // This one section result is reused for both NonIssueCases and NonLotoCases below, and the
        // related one likewise.
        var deviceCases = await GetDeviceNonLotoCasesAsync(dc, instanceSetting, ct);
        var relatedCases = await GetRelatedNonLotoCasesAsync(dc, instanceSetting, ct);

        // The non-LOTO button and the LOTO button each show only when their list has a category;
        // the general create button shows when either does.
        return new DeviceAllCaseTypesModel
        {
            ShowCaseDeviceSelection = canLinkDevice || canLinkPoint,
            ShowCreateCaseButton = categoriesIssue.Count > 0,
            CreateCaseButtonTitle = GetCreateCaseButtonTitle(categoriesIssue, AppResources.CreateNewCaseDetailsReport),
            ShowNonLotoCreateCaseButton = categoriesNonLoto.Count > 0,
            NonLotoCreateCaseButtonTitle = GetCreateCaseButtonTitle(categoriesNonLoto, AppResources.CreateNewCaseDetailsReport),
            ShowLotoCreateCaseButton = categoriesLoto.Count > 0,
            LotoCreateCaseButtonTitle = GetCreateCaseButtonTitle(categoriesLoto, AppResources.AddCategoryShortFormat),
            ProblemCases = deviceIssueCases,
            RelatedIssueCases = relatedIssueCases,
            NonIssueCases = deviceCases,
            RelatedNonIssueCases = relatedCases,
            LotoCases = lotoPermits,
            RelatedLotoCases = relatedLotoPermits,
            NonLotoCases = deviceCases,
            RelatedNonLotoCases = relatedCases,
        };
    }

    /// <summary>
    /// Loads this device's Problem-type issues through the GetDeviceIssues extension, drops LOTO
    /// categories, and reports open and closed counts.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetDeviceIssueCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        // Stops before the query is built if cancellation was already requested; ToListAsync also
        // observes the token.
        ct.ThrowIfCancellationRequested();

        // Results are not tracked, but identity resolution makes rows that share a related entity
        // point to one instance.
        var deviceIssues = await dc.Set<DeviceIssue>()
            .GetDeviceIssues(DeviceId, new HashSet<MaintenanceCategoryType> { MaintenanceCategoryType.Problem }, true)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return GenerateModel(
            ExcludeLotoCategories(deviceIssues, instanceSetting),
            OpenClosedCaseSection(LordaLin.Imms.AppResources.Issues),
            instanceSetting);
    }

    /// <summary>
    /// Same as the device issue section, but for non-disabled Problem issues on child devices whose
    /// ParentId is this device.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetRelatedDeviceIssueCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var deviceIssues = await dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId &&
                !deviceIssue.Disabled &&
                deviceIssue.Sr.Category.Type == MaintenanceCategoryType.Problem)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return GenerateModel(
            ExcludeLotoCategories(deviceIssues, instanceSetting),
            OpenClosedCaseSection(LordaLin.Imms.AppResources.RelatedIssues),
            instanceSetting);
    }

    /// <summary>
    /// Loads every non-disabled issue on this device whose category has a type, then keeps only
    /// LOTO categories in memory.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetDeviceLotoCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        var deviceIssues = await dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.DeviceId == DeviceId &&
                !deviceIssue.Disabled &&
                deviceIssue.Sr.Category.Type.HasValue)
            .ToListAsync(ct);

        // Uses the Active count style and permit wording, so closed permits read as permits rather
        // than cases.
        return GenerateModel(
            KeepLotoCategories(deviceIssues, instanceSetting),
            new CaseSectionTextOptions(
                LordaLin.Imms.AppResources.LotoPermits,
                CaseSectionHeaderCountStyle.Active,
                GetClosedLotoPermitsText),
            instanceSetting);
    }

    /// <summary>
    /// Child-device LOTO permits; the Active header style is kept, but closed text uses the general
    /// case wording.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetRelatedLotoCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        var deviceIssues = await dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId &&
                !deviceIssue.Disabled &&
                deviceIssue.Sr.Category.Type.HasValue)
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return GenerateModel(
            KeepLotoCategories(deviceIssues, instanceSetting),
            ActiveCaseSection(LordaLin.Imms.AppResources.RelatedLoto),
            instanceSetting);
    }

    /// <summary>
    /// Excludes Problem, Pm and Task types in the query; Type.Value is read only after HasValue,
    /// then LOTO categories are removed in memory.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetDeviceNonLotoCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        var deviceIssues = await dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.DeviceId == DeviceId &&
                !deviceIssue.Disabled &&
                deviceIssue.Sr.Category.Type.HasValue &&
                !_excludedNonLotoListTypes.Contains(deviceIssue.Sr.Category.Type.Value))
            .ToListAsync(ct);

        return GenerateModel(
            ExcludeLotoCategories(deviceIssues, instanceSetting),
            OpenClosedCaseSection(LordaLin.Imms.AppResources.Cases),
            instanceSetting);
    }

    /// <summary>
    /// Same filters as the device non-LOTO section, applied to issues on child devices.
    /// </summary>
    private async Task<DeviceAllCaseTypesModel.SectionData> GetRelatedNonLotoCasesAsync(DataContext dc,
        InstanceSetting instanceSetting,
        CancellationToken ct)
    {
        var deviceIssues = await dc.Set<DeviceIssue>()
            .AddRequiredIncludes()
            .Where(deviceIssue => deviceIssue.Device.ParentId == DeviceId &&
                !deviceIssue.Disabled &&
                deviceIssue.Sr.Category.Type.HasValue &&
                !_excludedNonLotoListTypes.Contains(deviceIssue.Sr.Category.Type.Value))
            .AsNoTrackingWithIdentityResolution()
            .ToListAsync(ct);

        return GenerateModel(
            ExcludeLotoCategories(deviceIssues, instanceSetting),
            OpenClosedCaseSection(LordaLin.Imms.AppResources.RelatedCases),
            instanceSetting);
    }

    /// <summary>
    /// Splits issues into active ones, turned into list models, and closed ones, which are only
    /// counted. For example, three issues with one closed give a header with 2 open and 1 closed,
    /// two list entries, and the single-closed-case text.
    /// </summary>
    private static DeviceAllCaseTypesModel.SectionData GenerateModel(
        ICollection<DeviceIssue> allDeviceIssues,
        CaseSectionTextOptions sectionTextOptions,
        InstanceSetting instanceSetting)
    {
        // An empty input returns the bare header with no counts and ShouldShowList false.
        if (allDeviceIssues.Count == 0)
            return new DeviceAllCaseTypesModel.SectionData
            {
                SectionHeader = sectionTextOptions.SectionHeader,
                Cases = new List<DeviceCaseListModel>(),
                ClosedCasesCount = 0,
                ClosedCasesText = string.Empty,
                ShouldShowList = false,
            };

        var activeCases = new List<DeviceCaseListModel>();
        var closedCasesCount = 0;

        foreach (var issue in allDeviceIssues)
        {
            // An issue counts as closed when any of its state logicals has a Kind in
            // NotOpenStateLogicalSet; a missing Sr, State or Logicals, or an empty Logicals list,
            // leaves it active.
            var showEstimatedDueDate = issue.Sr?.State?.Logicals?
                .All(l => !SRState.NotOpenStateLogicalSet.Contains(l.Kind)) ?? true;

            if (showEstimatedDueDate)
            {
                activeCases.Add(issue.ToDeviceCaseListModel(instanceSetting, showEstimatedDueDate));
            }
            else
            {
                closedCasesCount++;
            }
        }

        if (activeCases.Count == 0 && closedCasesCount == 0)
            return new DeviceAllCaseTypesModel.SectionData
            {
                SectionHeader = sectionTextOptions.SectionHeader,
                Cases = new List<DeviceCaseListModel>(),
                ClosedCasesCount = 0,
                ClosedCasesText = string.Empty,
                ShouldShowList = false,
            };

        // ShouldShowList is true even when every issue is closed, giving a header such as 0 open
        // and 2 closed with an empty list.
        return new DeviceAllCaseTypesModel.SectionData
        {
            SectionHeader = GetSectionHeaderWithCounts(sectionTextOptions, activeCases.Count, closedCasesCount),
            Cases = activeCases,
            ClosedCasesCount = closedCasesCount,
            ClosedCasesText = sectionTextOptions.ClosedCasesTextFormatter(closedCasesCount),
            ShouldShowList = true,
        };
    }

    /// <summary>
    /// Factory for sections whose header shows open and closed counts and whose closed text uses
    /// case wording.
    /// </summary>
    private static CaseSectionTextOptions OpenClosedCaseSection(string sectionHeader) =>
        new(sectionHeader, CaseSectionHeaderCountStyle.OpenClosed, GetClosedCasesText);

    /// <summary>
    /// Factory for sections whose header shows only the active count; the closed text still uses
    /// case wording.
    /// </summary>
    private static CaseSectionTextOptions ActiveCaseSection(string sectionHeader) =>
        new(sectionHeader, CaseSectionHeaderCountStyle.Active, GetClosedCasesText);

    /// <summary>
    /// With OpenClosed, 2 open and 0 closed give "Header (2 Open)", while 2 open and 3 closed add
    /// ", 3 Closed"; Active ignores closedCount. Any value outside the two enum members throws
    /// UnreachableException.
    /// </summary>
    private static string GetSectionHeaderWithCounts(CaseSectionTextOptions sectionTextOptions,
        int openCount,
        int closedCount) =>
        sectionTextOptions.HeaderCountStyle switch
        {
            CaseSectionHeaderCountStyle.OpenClosed when closedCount > 0 =>
                $"{sectionTextOptions.SectionHeader} ({openCount} {AppResources.Open}, {closedCount} {AppResources.Closed})",
            CaseSectionHeaderCountStyle.OpenClosed =>
                $"{sectionTextOptions.SectionHeader} ({openCount} {AppResources.Open})",
            CaseSectionHeaderCountStyle.Active =>
                $"{sectionTextOptions.SectionHeader} ({openCount} {AppResources.Active})",
            _ => throw new UnreachableException(),
        };

    /// <summary>
    /// 0 gives empty text, 1 gives the singular resource, and any other count is prefixed to the
    /// plural resource, so 4 gives "4" followed by ClosedCases.
    /// </summary>
    private static string GetClosedCasesText(int closedCount) =>
        closedCount switch
        {
            0 => string.Empty,
            1 => AppResources.NumberOneClosedCase,
            _ => $"{closedCount} {AppResources.ClosedCases}",
        };

    /// <summary>
    /// Same rule as GetClosedCasesText, worded for LOTO permits.
    /// </summary>
    private static string GetClosedLotoPermitsText(int closedCount) =>
        closedCount switch
        {
            0 => string.Empty,
            1 => AppResources.NumberOneClosedLotoPermit,
            _ => $"{closedCount} {AppResources.ClosedLotoPermits}",
        };

    /// <summary>
    /// An issue with no Sr passes a null category to the resolver; the filtered result is
    /// materialized so GenerateModel can read Count.
    /// </summary>
    private static ICollection<DeviceIssue> KeepLotoCategories(ICollection<DeviceIssue> deviceIssues,
        InstanceSetting instanceSetting) =>
        deviceIssues
            .Where(deviceIssue => LotoCategoryResolver.IsLotoCategory(deviceIssue.Sr?.Category, instanceSetting))
            .ToArray();

    /// <summary>
    /// Complement of KeepLotoCategories with the same null handling.
    /// </summary>
    private static ICollection<DeviceIssue> ExcludeLotoCategories(ICollection<DeviceIssue> deviceIssues,
        InstanceSetting instanceSetting) =>
        deviceIssues
            .Where(deviceIssue => !LotoCategoryResolver.IsLotoCategory(deviceIssue.Sr?.Category, instanceSetting))
            .ToArray();

    /// <summary>
    /// Gets the ids of categories allowed for this user, contract set and device type, then fetches
    /// the typed categories for those ids in one call. The result follows the order of categoryIds:
    /// an id absent from the mapping adds nothing, an entry holding several categories adds all of
    /// them, and a repeated id adds its categories again.
    /// </summary>
    private static async Task<List<SRCategory>> GetCreateCategoriesAsync(DataContext dc,
        User user,
        HashSet<long> activeContractIds,
        long? deviceTypeId,
        CancellationToken ct)
    {
        var categoryIds = dc.SRCategoryForUserAndDeviceType(user, activeContractIds, deviceTypeId)
            .Select(category => category.Id)
            .ToList();

        var typeMapping = await dc.SRCategoriesWithType(categoryIds, ct);

        return categoryIds.SelectMany(categoryId => typeMapping.TryGetValue(categoryId, out var v)
                ? v
                : [])
            .ToList();
    }

    /// <summary>
    /// A single category with a non-blank name gives AddCategoryShortFormat formatted with that
    /// name; zero categories, several, or one with a blank name fall back to multipleCategoryTitle.
    /// </summary>
    private static string GetCreateCaseButtonTitle(
        ICollection<SRCategory> categories,
        string multipleCategoryTitle) => categories.Count == 1
        && categories.First() is { Name: var Name }
        && !string.IsNullOrWhiteSpace(Name)
        ? string.Format(AppResources.AddCategoryShortFormat, Name)
        : multipleCategoryTitle;
}
