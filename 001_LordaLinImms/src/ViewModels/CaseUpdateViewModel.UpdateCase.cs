/*
 * Opens the form for editing an existing case. The case held by the edit context is used to look
 * up its contract and category, the builder's field behaviors for them are copied with the
 * category locked, and the form is opened with the mother model as its update model. When the form
 * reports a saved update, the update is closed and then the flow itself.
 */
using System.Collections.Immutable;
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using ReactiveUI;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Views;
using LordaLin.Imms.Utilities;
using EditContext = LordaLin.Imms.Data.EditContext;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

// 案件更新に関する処理
public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
    async Task DoShowCaseUpdateFormForUpdateCaseAsync(IImmutableStack<ViewModelBackStackEntry> backStack, CancellationToken ct)
    {
        var sr = EditContext.Current.SR;
        // Contract and category are read by two separate queries on the case id; each gives null
        // when the case is not found.
        var contract = await dc.Set<SR>().Include(it => it.Contract)
            .Where(it => it.Id == sr.Id)
            .Select(it => (it.Contract as Contract)!)
            .FirstOrDefaultAsync(ct);
        var category = await dc.Set<SR>().Include(it => it.Category)
            .Where(it => it.Id == sr.Id)
            .Select(it => (it.Category as SRCategory)!)
            .FirstOrDefaultAsync(ct);
        var fieldBehaviorModel = await caseCreateModelBuilder.GetFieldBehaviorModelAsync(contract, category, ct);
        var f = fieldBehaviorModel;
        // Each field behavior is copied by hand with only CategoryReadOnly forced to true, so the
        // category cannot be changed while updating; a property added to SRFieldBehaviorFormModel
        // keeps its default here unless it is added to this list.
        fieldBehaviorModel = new SRFieldBehaviorFormModel {
            CustomerName = f.CustomerName,
            ChargeUserId = f.ChargeUserId,
            ContactName = f.ContactName,
            IllnessDate = f.IllnessDate,
            SiteInfo = f.SiteInfo,
            CategoryId = f.CategoryId,
            CategoryReadOnly = true,
            InitialPriorityId = f.InitialPriorityId,
            CompletionPlanDate = f.CompletionPlanDate,
            AppointmentDate = f.AppointmentDate,
            StaffAllocateDate = f.StaffAllocateDate,
            ProcessingUserId = f.ProcessingUserId,
            LocationType = f.LocationType,
            PositionId = f.PositionId,
            ProgressStatus = f.ProgressStatus,
            TreeOrLocation = f.TreeOrLocation,
            ConfirmationCompleted = f.ConfirmationCompleted,
            CompletedDate = f.CompletedDate,
            SpotConfirmationTime = f.SpotConfirmationTime,
            OccurrenceLocation = f.OccurrenceLocation,
            EquipmentName = f.EquipmentName,
            ProductName = f.ProductName,
            ModelNumber = f.ModelNumber,
            MachineNumber = f.MachineNumber,
            ManufacturingNumber = f.ManufacturingNumber,
            ManufacturingDate = f.ManufacturingDate,
            UsageFeeManagementTargetId = f.UsageFeeManagementTargetId,
            MaintenanceTargetId = f.MaintenanceTargetId,
            FaultDescription = f.FaultDescription,
            FaultCode = f.FaultCode,
            FailurePhenomenon = f.FailurePhenomenon,
            ServiceOrderId = f.ServiceOrderId,
            ServiceOrderDetailId = f.ServiceOrderDetailId,
            InspectionSheetId = f.InspectionSheetId,
            ReassignmentComments = f.ReassignmentComments,
            DocumentedUserId = f.DocumentedUserId,
            LoginUserId = f.LoginUserId,
            NotifiedUserId = f.NotifiedUserId,
            JobNumberId = f.JobNumberId,
            CustomerId = f.CustomerId,
            ReportTemplateId = f.ReportTemplateId,
            PlaceOrderNumberId = f.PlaceOrderNumberId,
            MotherId = f.MotherId,
            UpdateCaseAssociatingPolicy = f.UpdateCaseAssociatingPolicy,
        };
        // The form edits the mother model, not the case read above; only ContractId comes from the
        // case's contract.
        var parameter = new CaseUpdateViewModel.Parameter {
            ProjectId = projectId,
            ReadOnly = readOnly,
            UpdateModel = mother!,
            FieldBehaviors = fieldBehaviorModel,
            ContractId = contract.Id,
            BackStack = backStack,
        };
        // Ignore stops a second form of the same view model from opening while this one is shown.
        var options = ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy:DuplicateViewModelPolicy.Ignore);
        var request = new ViewModelRequest(typeof(CaseUpdateViewModel), parameter, options);

        var navigator = new BaseEntityUpdateNavigator<CaseUpdateViewModel, bool> {
            Request = request,
            ResultAction = async (updated, _, viewModel, ct2) => {
                // A false result leaves everything open; on true, CloseUpdate runs before Close so
                // the update ends before the flow is closed.
                if (updated) {
                    await CloseUpdate(viewModel, ct2);
                    await Close(viewModel, ct2);
                }
            },
        };

        await navigator.Navigate(Navigator, ct).ConfigureAwait(false);
    }
}
