/*
 * Validates an asset edit form with FluentValidation. It mixes plain field checks with
 * asynchronous checks that query the supplied DataContext. Constructor arguments choose which rule
 * groups apply: updateGlobalAsset lifts the contract requirement, validateCustomFields turns on
 * per-field validation, and userSyncId names the user whose contract permissions are checked.
 * Uniqueness queries leave out the asset being edited, so saving an unchanged asset does not clash
 * with itself. Because the rules include MustAsync and CustomAsync, the validator has to be run
 * through its asynchronous validate method.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;

using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;

namespace LordaLin.Imms.Models.Validators;

public class AssetEditModelValidator : AbstractValidator<AssetEditModel>
{
    /// <summary>
    /// A tag of 5 characters such as "ABC12" fails, and one of 6 such as "ABC123" passes.
    /// </summary>
    public const int AssetTagMinimumLength = 6;

    public AssetEditModelValidator(DataContext dc, long userSyncId, bool updateGlobalAsset, bool validateCustomFields)
    {
        // The context is captured by the async rule lambdas below, so a null would otherwise
        // surface only when one of them first queries.
        ArgumentNullException.ThrowIfNull(dc);

        RuleFor(model => model.Manufacturer)
            .NotNull()
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // Failures are reported under the key "Model" rather than "AssetModel".
        RuleFor(model => model.AssetModel)
            .NotNull()
            .OverridePropertyName("Model")
            .WithName(AppResources.Model)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        RuleFor(model => model.Status)
            .NotNull()
            .WithName(AppResources.State)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        // When updateGlobalAsset is true, an asset may be saved with no contracts at all.
        RuleFor(model => model.Contracts)
            .NotEmpty()
            .When(_ => !updateGlobalAsset)
            .WithMessage(AppResources.PropertyNameDashValueIsNotSet);

        When(model => model.HasContractsChanged, () =>
        {
            // The rule takes the whole model, because the permission check compares the current
            // contract list with the original one.
            RuleFor(model => model)
                .MustAsync(async (model, ct) => await DoVerifyAssetContractsAsync(dc, model, userSyncId, ct))
                .WithMessage(AppResources.ContractsInsufficientPrivilegesToModifyRemove)
                .OverridePropertyName(nameof(AssetEditModel.Contracts));
        });

        When(model => !string.IsNullOrWhiteSpace(model.Tag), () =>
        {
            RuleFor(model => model.Tag)
                .Must(tag => !tag.Contains(' '))
                .WithMessage(AppResources.PropertyNameDashValueCannotContainSpaces)
                .DependentRules(() =>
                {
                    RuleFor(model => model.Tag)
                        .MinimumLength(AssetTagMinimumLength)
                        .WithMessage(AppResources.PropertyNameDashValueMustBeMinLengthCharactersOrMore)
                        .DependentRules(() =>
                        {
                            RuleFor(model => model.Owner)
                                .NotNull()
                                .WithMessage(AppResources.PropertyNameDashOnlyAssetsWithOwnerSetMayHaveTags);
                        });
                });
        });

        When(model => model.IsConsumable, () =>
        {
            // A consumable must leave both Tag and SerialNumber blank. Each message ends with the
            // name of the field at fault.
            RuleFor(model => model.Tag)
                .Must(string.IsNullOrWhiteSpace)
                .WithName(AppResources.Tag)
                .WithMessage($"{AppResources.PropertyNameDashConsumableCannotHaveUniqueIdentifier} {AppResources.Tag}");

            RuleFor(model => model.SerialNumber)
                .Must(string.IsNullOrWhiteSpace)
                .WithName(AppResources.SerialNumber)
                .WithMessage($"{AppResources.PropertyNameDashConsumableCannotHaveUniqueIdentifier} {AppResources.SerialNumber}");
        });

        When(model => model.IsTrackable, () =>
        {
            // Whitespace-only values count as missing here, so a trackable asset needs a real tag
            // or serial number.
            RuleFor(model => model)
                .Must(HasTagOrSerialNumber)
                .WithName(AppResources.Model)
                .WithMessage(AppResources.PropertyNameDashTrackableAssetRequiresEitherASerialNumberOrTag)
                .OverridePropertyName("Model");

            When(model => model.HasTagAndOwner(), () =>
            {
                RuleFor(model => model)
                    .MustAsync(async (model, ct) =>
                    {
                        // A tag must be unique for each owner. Two assets with different owners
                        // may share a tag.
                        IQueryable<Asset> query = dc.Set<Asset>()
                            .Where(it => it.Tag == model.Tag && it
                            .OwnerId == model.Owner.Id);

                        // For a new asset (no AssetId), any existing match fails. For an edit, the
                        // asset's own row is excluded.
                        if (model.AssetId.HasValue)
                        {
                            query = query.Where(it => it.Id != model.AssetId.Value);
                        }

                        return !await query.AnyAsync(ct);
                    })
                    .WithName(AppResources.Tag)
                    .WithMessage(AppResources.PropertyNameDashAssetWithThisOwnerAndTagAlreadyExists)
                    .OverridePropertyName(nameof(AssetEditModel.Tag));
            });

            When(model => model.HasSerialNumberAndManufacturer(), () =>
            {
                RuleFor(model => model)
                    .MustAsync(async (model, ct) =>
                    {
                        // A serial number must be unique for each manufacturer, reached through
                        // the asset's Model.ManufacturerId.
                        IQueryable<Asset> query = dc.Set<Asset>()
                            .Where(it => it.SerialNum == model.SerialNumber && it.Model
                            .ManufacturerId == model.Manufacturer.Id);

                        if (model.AssetId.HasValue)
                        {
                            query = query.Where(it => it.Id != model.AssetId.Value);
                        }

                        return !await query.AnyAsync(ct);
                    })
                    .WithName(AppResources.SerialNumber)
                    .WithMessage(AppResources.PropertyNameDashAssetWithThisManufacturerAndSerialNumberAlreadyExists)
                    .OverridePropertyName(nameof(AssetEditModel.SerialNumber));
            });
        });

        // When editing without delete permission, every original contract must still be present.
        // Adding contracts is still allowed.
        When(model => !model.IsCreate && !model.CanDeleteContracts, () =>
        {
            RuleFor(model => model)
                .Must(model => model.OriginalContracts.All(c => model.Contracts.Contains(c)))
                .WithName(AppResources.Contracts)
                .WithMessage(AppResources.PropertyNameDashYouDoNotHavePermissionToDeleteAssetContracts)
                .OverridePropertyName(nameof(AssetEditModel.Contracts));
        });

        RuleFor(model => model.Location)
            .CustomAsync(async (location, context, ct) =>
            {
                AssetEditModel model = context.InstanceToValidate;

                // The location check is skipped when there are no contracts, no location, or when
                // the location has no linked contracts.
                if (model.Contracts == null || !model.Contracts.Any())
                {
                    return;
                }

                if (location == null)
                {
                    return;
                }

                List<Contract> locationContracts = await dc.Set<ContractLocation>()
                    .AsNoTracking()
                    .Where(contractLocation => contractLocation.LocationId == location.Id)
                    .Select(contractLocation => contractLocation.Contract)
                    .ToListAsync(ct);

                if (locationContracts.Count == 0)
                {
                    return;
                }

                // Contracts flagged IsReference are exempt. Each remaining contract that is not
                // linked to the location is named in the failure.
                List<string> additionalContracts = model.Contracts
                    .Where(contract => !locationContracts.Contains(contract) && !contract.SyncStatus.HasFlag(DataSyncStatus.IsReference))
                    .Select(contract => contract.Name)
                    .ToList();

                if (additionalContracts.Count == 0)
                {
                    return;
                }

                string additionalContractNames = string.Join(", ", additionalContracts);
                context.AddFailure(AppResources.Location, $"Location is not in one of the asset's provided contracts: {additionalContractNames}");
            });

        When(model => model.Manufactured.HasValue, () =>
        {
            RuleFor(model => model.Manufactured)
                .Must((_, manufactured) => DateTime.Now >= manufactured)
                .WithMessage(AppResources.PropertyNameDashCannotBeInTheFuture);
        });

        When(model => validateCustomFields && model.CustomFieldsModel != null, () =>
        {
            // Custom fields from every group are flattened into one list, and each one is
            // validated by CustomFieldValidator.
            RuleForEach(model => model.CustomFieldsModel.GroupTypeMap.SelectMany(x => x.Value).ToList())
                .SetValidator(new CustomFieldValidator(dc, true))
                .WithName(AppResources.CustomFields);
        });
    }

    private static bool HasTagOrSerialNumber(AssetEditModel model)
    {
        return !string.IsNullOrWhiteSpace(model.Tag) || !string.IsNullOrWhiteSpace(model.SerialNumber);
    }

    private static async Task<bool> DoVerifyAssetContractsAsync(DataContext dc, AssetEditModel model, long userSyncId, CancellationToken ct)
    {
        // An unknown sync id makes the check fail, which reports the contracts as lacking
        // privilege.
        User user = await dc.GetUserForSyncIdAsync(userSyncId, ct);

        if (user is null)
        {
            return false;
        }

        // The set differences use Contract equality and then keep ids. For example, original {A,B}
        // and new {B,C} give added {C} and removed {A}.
        HashSet<long> addedContracts = model.Contracts
            .Except(model.OriginalContracts)
            .Select(it => it.Id)
            .ToHashSet();

        HashSet<long> removedContracts = model.OriginalContracts
            .Except(model.Contracts)
            .Select(it => it.Id)
            .ToHashSet();

        // Check addition permissions for contracts
        if (addedContracts.Count > 0 && addedContracts.Any(contractId => !user.CanCreateAsset(contractId)))
        {
            // The user must be able to create assets on each added contract. Removals are then
            // checked together in one call.
            return false;
        }

        // Check deletion permission for contracts
        if (removedContracts.Count > 0 && !user.CanDeleteAsset(removedContracts))
        {
            return false;
        }

        return true;
    }
}
