/*
 * Lets the user choose a job number for a case from options tied to the model's contract. Options
 * come from a fallback chain: enabled job numbers linked to the contract, then all enabled ones if
 * the contract allows non-customer job numbers, then enabled ones of the contracting agent or
 * customer. They are shown in a single-value picker through the navigator. The model's JobNumber
 * is replaced only when a different item is chosen.
 */
using System.Drawing;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using Microsoft.EntityFrameworkCore;
using ReactiveUI;
using Maui = Microsoft.Maui.Controls;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel : BaseUpdateViewModel
{
    private async Task SelectJobNumber(BaseUpdateModel model, DbContext dc, Point buttonLocation, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(model);

        var contract = model.Contract;
        if (contract == null)
        {
            // Without a contract there is nothing to offer, so no picker opens.
            return;
        }
        var jobNumberOptions = await dc.Set<ContractJobNumber>().Where(it => it.ContractId == contract.Id && !it.JobNumber.Disabled).Select(it => it.JobNumber).ToListAsync(ct);
        if (jobNumberOptions.Count == 0 && contract.AllowNonCustomerJobNumbers)
        {
            jobNumberOptions = await dc.Set<JobNumber>().Where(it => !it.Disabled).ToListAsync(ct);
        }
        if (jobNumberOptions.Count == 0)
        {
            // The contracting agent takes precedence over the customer; if both are null, the list
            // stays empty and the picker shows NoItemsText.
            var customer = await dc.Set<Contract>().Where(it => it.Id == contract.Id).Select(it => it.ContractingAgent ?? it.Customer).FirstOrDefaultAsync(ct);
            if (customer != null)
            {
                jobNumberOptions = await dc.Set<JobNumber>().Where(it => it.CustomerId == customer.Id && !it.Disabled).ToListAsync(ct);
            }
        }

        // The cast requires a CaseUpdateModel and throws InvalidCastException for any other model.
        var jobNumber = ((CaseUpdateModel)model).JobNumber;
        // Items are sorted by Name, and the current job number, if any, is preselected.
        var jobNumberParameter = new ItemPickerListViewModel.Parameter
        {
            Title = AppResources.JobNumber,
            NoItemsText = AppResources.NoJobNumbersFound,
            Items = jobNumberOptions
                .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.CompositeJobNumber, it.Name))
                .OrderBy(it => it.Name)
                .ToList(),
            PageSize = 100,
            SelectedIds = jobNumber != null ? new HashSet<long> { jobNumber.Id } : new HashSet<long>(),
            IsSingleValue = true,
            PickerButtonLocation = buttonLocation
        };
        var jobNumberResult = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(jobNumberParameter, GetViewPresenterOptions(), ct);
        if (jobNumberResult != null)
        {
            ISet<long>? jobNumberResponse = null;
            try
            {
                jobNumberResponse = await jobNumberResult.Result;
            }
            catch (OperationCanceledException) { }
            // A null, empty or multi-item response also leaves the model unchanged.
            if (jobNumberResponse?.Count == 1)
            {
                var newId = jobNumberResponse.Single();
                // Reselecting the current item causes no assignment; a new id is resolved against
                // the loaded options.
                if (jobNumber == null || jobNumber.Id != newId)
                {
                    ((CaseUpdateModel)model).JobNumber = jobNumberOptions.Single(it => it.Id == newId);
                }
            }
        }
    }
}
