/*
 * Chooses the step after a category is picked for a new case. A case with a mother opens the form
 * directly. Otherwise the contract's symptom selection policy decides between opening the form
 * without symptoms and showing the symptom list.
 */
using DynamicData;
using DynamicData.Binding;
using System.Reactive.Disposables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Collections.Immutable;
using ReactiveUI;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using LordaLin.Imms.Models;
using Serilog;
using LordaLin.Imms.Data;
using EditContext = LordaLin.Imms.Data.EditContext;
using FluentValidation;

namespace LordaLin.Imms.ViewModels;

public sealed partial class CaseUpdateViewModel
{
    async Task ShowSymptomSelectionIfNeededAsync(IImmutableStack<ViewModelBackStackEntry> backStack,
        Contract contract, SRCategory category, EntityCustomFieldsModel customFieldsModel, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var entity = EditContext.Current.CustomerSideCase;
        // The mother field or the case's MotherId is enough to skip symptom selection; the form
        // then gets only the contract, the category and the spot mother model.
        if (mother is { } || entity.MotherId != null) {
            await DoShowCaseUpdateFormAsync(new CaseCreateModelBuilder.Configuration {
                Contract = contract,
                Category = category,
                MotherModelForSpot = motherModelForSpot,
            }, customFieldsModel, ct);
            return;
        }

        // Only the two policy values below are handled; any other value throws, so a new policy
        // value needs its own case here.
        switch (contract.SymptomSelectionPolicy) {
        case ContractSymptomSelectionPolicy.DoNotSelect:
            await DoShowCaseUpdateFormAsync(new CaseCreateModelBuilder.Configuration {
                Contract = contract,
                Category = category,
                MotherModelForSpot = motherModelForSpot,
            }, customFieldsModel, ct);
            break;
        case ContractSymptomSelectionPolicy.SelectFromAllSymptoms:
            await DoShowCaseSymptomListAsync(backStack, ct);
            break;
        default:
            throw new InvalidCastException("未対応の値です / contract.SymptomSelectionPolicy={0}".P(contract.SymptomSelectionPolicy));
        }
    }
}
