/*
 * Declares the parameter the case form receives and opens a create-mode case form from a workflow
 * activity screen. DoShowWfActivityCaseListAsync reads the edit context's case, resolves its
 * contract, category, custom fields and site and customer organizations, finds the earliest stored
 * entity data row for the case and takes field behaviors from it or from the builder. It then
 * calls DoShowCaseUpdateFormAsync with most lookup data left empty and both the original workflow
 * and the template marked invalidated. IsAllowedIllnessDate decides whether a date is allowed by
 * the contract's two ranges.
 */
using System.Collections.Immutable;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using ReactiveUI;
using LordaLin.Imms.Models;
using LordaLin.Imms.Views;
using LordaLin.Imms.Utilities;
using EditContext = LordaLin.Imms.Data.EditContext;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel, IViewModelMarkInitialization
{
    protected override CaseUpdateViewModel? ThisForInitialMarking => this;

    /// <summary>
    /// Hides the base Parameter type with the values the case form reads; unset ids stay null,
    /// InitialPriorityId is zero when not set and IsWorkflowEnabled starts false.
    /// </summary>
    public new class Parameter : ViewModelParameter<CaseUpdateViewModel>
    {
        public uint? ProjectId { get; set; }
        public CaseCreateModelView.Parameter? CaseCreateModelViewParameter { get; set; }
        public long? ContractId { get; set; }
        public long? MotherId { get; set; }
        public long? MotherContractId { get; set; }
        public long? MotherCategoryId { get; set; }
        public long? MotherCustomerOrganizationId { get; set; }
        public List<Symptom>? Symptoms { get; set; }
        public bool ReadOnly { get; set; }
        public CaseUpdateModel? UpdateModel { get; set; }
        public ICollection<LocalResource>? Photos { get; set; }
        public EntityCustomFieldsModel? CustomFieldsModel { get; set; }
        public uint InitialPriorityId { get; set; }
        public string? Title { get; set; }
        public string? Description { get; set; }
        public SRFieldBehaviorFormModel? FieldBehaviors { get; set; }
        public SRFieldBehaviorFormModel? DefaultFieldBehaviors { get; set; }
        public IImmutableStack<ViewModelBackStackEntry>? BackStack { get; set; }
        public bool IsWorkflowEnabled { get; set; } = false;
    }
}

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
    async Task DoShowWfActivityCaseListAsync(IImmutableStack<ViewModelBackStackEntry> backStack,
        WfActivityShowViewModel viewModel, CancellationToken ct)
    {
        var entity = EditContext.Current.CustomerSideCase;
        var sodId = viewModel.UpdateModel.SodId;
        var regularWfId = viewModel.UpdateModel.RegularWfId;
        // Contract and category are looked up only when the case holds their ids; otherwise they
        // stay null.
        var contract = entity.ContractId != null ? await GetContractAsync(entity.ContractId.Value, ct) : null;
        var category = entity.CategoryId != null ? await GetSRCategoryAsync(entity.CategoryId.Value, ct) : null;
        EntityCustomFieldsModel? customFieldsModel = null;
        // The custom fields are built in their own data action and handed out through the captured
        // local variable.
        await DataActionExecutor.Run(async (dc, ct) => {
            customFieldsModel = await EntityCustomFieldsModel.CreateAsync(entity, dc, ct);
        });
        var illnessFilterDateRange = contract!.IllnessFilterDateRange?.ToRange();
        var prohibitedReportingDateRange = contract!.ProhibitedReportingDateRange?.ToRange();

        // A sodId of zero means no service order detail; any other id must exist, since FirstAsync
        // throws when it is not found.
        var wsod = sodId != 0 ? await dc.Set<WorkflowServiceOrderDetail>().Where(it => it.Id == sodId).FirstAsync(ct) : null;
        // With a service order detail, its site and customer organizations are used; without one,
        // the case's organization is the site and its parent is the customer.
        var (siteId, customerId) = wsod != null
            ? (wsod.SiteOrganizationId, wsod.CustomerOrganizationId)
            : (entity.OrganizationId, entity.Organization!.ParentOrganizationId);
        // An id of zero or less leaves that organization null without querying.
        var siteOrganization = siteId > 0 ? await dc.Set<Organization>().Where(it => it.Id == siteId).FirstOrDefaultAsync(ct) : null;
        var customerOrganization = customerId > 0 ? await dc.Set<Organization>().Where(it => it.Id == customerId).FirstOrDefaultAsync(ct) : null;

        // The earliest row, by Id, with the case's client name and local id index is taken, with
        // its entries loaded.
        var sr = await dc.Set<EntityData>()
            .Include(it => it.Entries)
            .AsNoTracking()
            .Where(it => it.CreatedClientName == entity.CreatedClientName)
            .Where(it => it.LocalIdIndex == SR.CreateEntityDataLocalIdIndex(entity.LocalId!))
            .OrderBy(it => it.Id)
            .FirstOrDefaultAsync(ct);

        SRFieldBehaviorFormModel? viewFieldBehaviors;
        // Field behaviors stored in that row are preferred; when the row or its values are
        // missing, the builder's behaviors for the contract and category are used.
        viewFieldBehaviors = sr?.GetSREntryValues(5);
        if (viewFieldBehaviors is not {}) {
            viewFieldBehaviors = await caseCreateModelBuilder.GetFieldBehaviorModelAsync(contract, category, ct);
        }

        await DoShowCaseUpdateFormAsync(viewModel, new CaseCreateModelView.Parameter {
            CaseCreateModelViewMode = CaseCreateModelView.Mode.Create,
            ProjectData = default,
            Contract = contract,
            OrganizationData = default,
            CategoryId = category!.Id,
            IllnessFilterData = illnessFilterDateRange is {} ? (default, IsAllowedIllnessDate(
                illnessFilterDateRange, prohibitedReportingDateRange, OID.GetDate(DateTimeOffset.Now))) : default,
            JobNumbersData = default,
            CanEditJobNumber = false,
            SiteOrganizationData = siteOrganization,
            CustomerOrganizationData = customerOrganization,
            TreesData = default,
            TreeId = null,
            LocationsData = default,
            LocationId = null,
            LocationDescription = null,
            PositionId = null,
            PositionSettingPolicy = SRPositionSettingPolicy.None,
            ContactNameSource = SRContactNameSource.None,
            ShowsNextServiceComments = false,
            DefaultFollowup = default,
            DefaultFollowReportSpecificationId = null,
            PaymentMethodisableValidation = false,
            DamageRepairStatuses = null,
            ContactsData = null,
            OriginalWfInvalidated = true,
            TemplateInvalidated = true,
            CustomerKeywordsData = [],
            UpdateModel = null,
            SentToCustomer = false,
            RWfStatusIsClosedByCs = entity.RegularWfStatusIsClosedByValue<RegularWfStatusByCs>(),
            IsLastRegularWfCaseAndAvailableForRewriting = false,
            CustomFieldsModel = customFieldsModel,
            FieldBehaviors = viewFieldBehaviors,
            WorkflowServiceOrderDetailId = sodId,
            RegularWf = await dc.Set<RegularWf>().Where(it => it.Id == regularWfId).FirstOrDefaultAsync(ct),
            ViewMode = default,
            BackStack = backStack,
            SR = sr,
        });
    }

    /// <summary>
    /// An empty allowed range accepts every date and a null prohibited range rejects none. Example:
    /// allowed 1 to 10 and prohibited 5 to 6 give false for day 5 and true for day 3.
    /// </summary>
    bool IsAllowedIllnessDate(DateTimeRange illnessFilterDateRange, DateTimeRange? prohibitedReportingDateRange, DateTime? date)
    {
        return (illnessFilterDateRange.IsEmpty || illnessFilterDateRange.Contains(date)) &&
            (prohibitedReportingDateRange is not {} r || !r.Contains(date));
    }
}
