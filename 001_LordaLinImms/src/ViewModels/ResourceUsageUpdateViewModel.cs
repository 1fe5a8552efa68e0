/*
 * Hosts the editing of one resource-usage model, either a material usage or a miscellaneous
 * expense. SetParameter must run first to store the model and the skip flag. The first
 * OnViewCreated then sets the title and navigates to a form view model that is given this instance
 * and the same model. The three picker methods each open a single-choice item picker (consumable
 * asset, measure unit or currency) and write the choice back into the shared model. SaveModelAsync
 * completes Result with the model, and Dispose completes it with null if no save happened.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using ReactiveUI.SourceGenerators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public sealed partial class ResourceUsageUpdateViewModel: BaseDataActionViewModel<ResourceUsageUpdateViewModel.Parameter> {
	/// <summary>
	/// Carries the model to edit and the skip-data-creation flag, which is forwarded unchanged to
	/// the form's parameter.
	/// </summary>
	public sealed class Parameter: ViewModelBackStackParameter {
		public required ResourceUsageUpdateModel Model { get; init; }

		public bool SkipDataCreation { get; init; }
	}

	/// <summary>
	/// Continuations run asynchronously, so code awaiting Result does not run inline inside
	/// SaveModelAsync or Dispose when the result is set.
	/// </summary>
	private readonly TaskCompletionSource<ResourceUsageUpdateModel?> result =
		new(TaskCreationOptions.RunContinuationsAsynchronously);

	/// <summary>
	/// Ensures the form navigation starts only once, even if the view is created again.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Assigned in SetParameter; OnViewCreated dereferences it, so SetParameter must be called
	/// before the view is created.
	/// </summary>
	private ResourceUsageUpdateModel model = null!;
	private bool skipDataCreation;
	[Reactive] private string _title;

	public ResourceUsageUpdateViewModel(IDataActionExecutor dataActionExecutor, IViewModelNavigator navigator,
	                                    IAnalyticsManager analyticsManager, IMessagePresenter messagePresenter):
		base(dataActionExecutor, navigator, analyticsManager, messagePresenter) { }

	public Task<ResourceUsageUpdateModel?> Result => result.Task;

	public ResourceUsageUpdateFormViewModel ResourceUsageUpdateFormViewModel { get; set; } = null!;

	protected override void OnViewCreated(ViewStateFlags flags) {
		base.OnViewCreated(flags);

		if (initialized) { return; }

		// Both branches set the title and navigate to the form with the same parameter; the update
		// path additionally throws if the model is null.
		if (model.IsCreate) {
			// The task is not awaited; initialized is set as soon as navigation has been started,
			// not when it finishes.
			CreateResourceUsageAsync().RunAndForget();
		} else {
			UpdateResourceUsageAsync().RunAndForget();
		}

		initialized = true;
	}

	protected override bool IsFormDirty() => model.IsModified;

	public override void SetParameter(Parameter parameter) {
		base.SetParameter(parameter);
		model = parameter.Model;
		skipDataCreation = parameter.SkipDataCreation;
	}

	/// <summary>
	/// This view model disposes the model it was given, so the model's lifetime ends with this
	/// view.
	/// </summary>
	public override void Dispose() {
		model?.Dispose();
		// The IsCompleted check keeps SetResult from throwing after a save has already completed
		// the result, while awaiters of an unsaved edit still receive null.
		if (!result.Task.IsCompleted) { result.SetResult(null); }

		base.Dispose();
	}

	public async Task ShowMaterialsListAsync(CancellationToken ct = default) {
		ct.ThrowIfCancellationRequested();

		var assetModels = await GetAssetModelsAsync(ct);
		// The count is checked before disabled assets are filtered out, so if every asset is
		// disabled the picker opens with an empty list.
		if (assetModels.Count == 0) {
			await ShowMessageAsync(AppResources.NoMaterialsFound, ct);
		} else {
			var items = assetModels
			           .Where(it => !it.Disabled)
			           .OrderBy(it => it.Name)
			           .Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name))
			           .ToList();

			var parameter = new ItemPickerListViewModel.Parameter {
				Title = AppResources.MaterialList,
				SelectedIds = model.AssetModel == null ? [] : [model.AssetModel.Id],
				Items = items,
				IsSingleValue = true,
			};

			var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
			                                                                                                 parameter,
			                                                                                                 GetViewPresenterOptions(),
			                                                                                                 ct);
			if (viewModel == null) {
				Logger.LogError("{ViewModel} == null", nameof(viewModel));
			} else {
				ISet<long>? selectedIds = null;
				// A cancelled picker leaves selectedIds null, which is handled the same as a
				// dismissal: the model is left unchanged.
				try {
					selectedIds = await viewModel.Result;
				} catch (OperationCanceledException) { }
				if (selectedIds != null) {
					// A non-empty set means a pick and only its first id is used; an empty set
					// means the selection was cleared, so the asset is reset to null.
					if (selectedIds.Any()) {
						var id = model.AssetModel?.Id;
						var assetModel = assetModels.FirstOrDefault(it => it.Id == selectedIds.First());
						// An id not found among the loaded assets leaves the model unchanged.
						if (assetModel != null) {
							var selectedId = assetModel.Id;
							// Re-picking the same asset skips the setter, so the model is not
							// marked modified without a real change.
							if (selectedId != id) {
								model.SetAssetModel(assetModel, true, true);
							}
						}
					} else {
						model.SetAssetModel(null, true, true);
					}
				}
			}
		}
	}

	public async Task ShowUnitOfMeasurementListAsync(CancellationToken ct = default) {
		ct.ThrowIfCancellationRequested();

		// Enum.GetValues returns the members sorted by underlying value, which becomes the
		// picker's order.
		var measureUnits = Enum.GetValues(typeof(MeasureUnit)).Cast<MeasureUnit>().ToArray();
		if (measureUnits.Length == 0) {
			await ShowMessageAsync(AppResources.NoUnitsOfMeasurementFound, ct);
		} else {
			// Each item's id is the member's underlying value as a long, and its label comes from
			// the member's EnumMember attribute value.
			var items = measureUnits.Select(it => new ItemPickerListViewModel.PickerItem(
			                                                                             Convert.ToInt64(it),
			                                                                             it.GetEnumMemberAttributeValue<MeasureUnit>())
			                        )
			                        .ToList();

			var parameter = new ItemPickerListViewModel.Parameter {
				Title = AppResources.UnitOfMeasurementList,
				SelectedIds = model.Uom.HasValue ? [Convert.ToInt64(model.Uom.Value)] : [],
				Items = items,
				IsSingleValue = true,
			};

			var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
			                                                                                                 parameter,
			                                                                                                 GetViewPresenterOptions(),
			                                                                                                 ct);
			if (viewModel == null) {
				Logger.LogError("{ViewModel} == null", nameof(viewModel));
			} else {
				ISet<long>? selectedIds = null;
				try {
					selectedIds = await viewModel.Result;
				} catch (OperationCanceledException) { }
				if (selectedIds != null) {
					if (selectedIds.Any()) {
						// -1 stands for no unit set. For example, with Uom null and a pick whose
						// value is 2, the comparison is 2 != -1, so the unit is set.
						var id = model.Uom.HasValue ? Convert.ToInt64(model.Uom.Value) : -1;
						// If no member matches the id, FirstOrDefault yields the enum's zero
						// value, which is then compared and applied like a real pick.
						var measureUnit = measureUnits.FirstOrDefault(it => Convert.ToInt64(it) == selectedIds.First());
						if (Convert.ToInt64(measureUnit) != id) { model.SetUnitOfMeasurement(measureUnit); }
					} else {
						model.SetUnitOfMeasurement(null);
					}
				}
			}
		}
	}

	public async Task ShowCurrencyListAsync(CancellationToken ct = default) {
		ct.ThrowIfCancellationRequested();

		// Same flow as the unit picker, with the -1 comparison and the empty-set reset applied to
		// CostCurrency.
		var currencies = Enum.GetValues(typeof(InternationalCurrency)).Cast<InternationalCurrency>().ToArray();
		if (currencies.Length == 0) {
			await ShowMessageAsync(AppResources.NoCurrenciesFound, ct);
		} else {
			var items = currencies.Select(it => new ItemPickerListViewModel.PickerItem(Convert.ToInt64(it),
			                                                                           it.GetEnumMemberAttributeValue<InternationalCurrency>())
			                      )
			                      .ToList();

			var parameter = new ItemPickerListViewModel.Parameter {
				Title = AppResources.CurrencyList,
				SelectedIds = model.CostCurrency.HasValue ? [Convert.ToInt64(model.CostCurrency.Value)] : [],
				Items = items,
				IsSingleValue = true,
			};

			var viewModel = await Navigator.Navigate<ItemPickerViewModel, ItemPickerListViewModel.Parameter>(
			                                                                                                 parameter,
			                                                                                                 GetViewPresenterOptions(),
			                                                                                                 ct);
			if (viewModel == null) {
				Logger.LogError("{ViewModel} == null", nameof(viewModel));
			} else {
				ISet<long>? selectedIds = null;
				try {
					selectedIds = await viewModel.Result;
				} catch (OperationCanceledException) { }
				if (selectedIds != null) {
					if (selectedIds.Any()) {
						var id = model.CostCurrency.HasValue ? Convert.ToInt64(model.CostCurrency.Value) : -1;
						var currency = currencies.FirstOrDefault(it => Convert.ToInt64(it) == selectedIds.First());
						if (Convert.ToInt64(currency) != id) { model.SetCostCurrency(currency); }
					} else {
						model.SetCostCurrency(null);
					}
				}
			}
		}
	}

	public async Task SaveModelAsync(CancellationToken ct = default) {
		// TrySetResult means only the first save's model reaches awaiters; later saves do not
		// throw.
		result.TrySetResult(model);
		// The callback closes this view only on Android phones; elsewhere it does nothing.
		await CloseIfNotDirty(() => {
			if (AppDeviceIdiom.IsAndroidPhone) { Navigator.Close(this, ct: ct).RunAndForget(); }
		}, true, ct);
	}

	/// <summary>
	/// The consumable-category filter runs inside the query; HasFullRecordData is applied in memory
	/// after the list is loaded.
	/// </summary>
	private Task<List<AssetModel>> GetAssetModelsAsync(CancellationToken ct) {
		return DataActionExecutor.Run(async (dc, ct2) => {
			return (await dc.Set<AssetModel>()
			                .Where(it => it.Type!.Category!.Type == AssetClass.Consumable)
			                .ToListAsync(ct2))
				.Where(it => it.HasFullRecordData())
				.ToList();
		}, ct);
	}

	private Task ShowMessageAsync(string messageText, CancellationToken ct) =>
		Navigator.NavigateMessage(messageText, ct: ct);

	/// <summary>
	/// Pickers are shown with options looked up under the fixed key "NavigationProxy", while the
	/// form is shown with the provider's default options.
	/// </summary>
	private static IViewPresenterOptions GetViewPresenterOptions() {
		var title = "NavigationProxy";
		return ViewPresenterOptionsProvider.GetOptions(title);
	}

	private Task UpdateResourceUsageAsync(CancellationToken ct = default) {
		// Throws if SetParameter has not supplied a model.
		if (model == null) { throw new InvalidOperationException(nameof(model)); }

		ct.ThrowIfCancellationRequested();

		// Only the two known usage types map to a title; any other type throws before navigation
		// starts.
		Title = model.Type switch {
			ResourceUsageModelType.MaterialUsage      => AppResources.MaterialUsage,
			ResourceUsageModelType.MiscellaneousUsage => AppResources.MiscellaneousExpenses,
			_                                         => throw new ArgumentOutOfRangeException(model.Type.ToString())
		};

		// The form gets this instance together with the same model object, so edits made through
		// the form and through the pickers land on one model.
		var parameter = new ResourceUsageUpdateFormViewModel.Parameter {
			Model = model,
			ResourceUsageUpdateViewModel = this,
			SkipDataCreation = skipDataCreation,
		};

		return Navigator.Navigate<ResourceUsageUpdateFormViewModel, ResourceUsageUpdateFormViewModel.Parameter>(
		                                                                                                        parameter,
		                                                                                                        ViewPresenterOptionsProvider.GetOptions(),
		                                                                                                        ct);
	}

	/// <summary>
	/// Same as UpdateResourceUsageAsync except for the null-model check, so it relies on
	/// SetParameter having run.
	/// </summary>
	private Task CreateResourceUsageAsync(CancellationToken ct = default) {
		ct.ThrowIfCancellationRequested();

		Title = model.Type switch {
			ResourceUsageModelType.MaterialUsage      => AppResources.MaterialUsage,
			ResourceUsageModelType.MiscellaneousUsage => AppResources.MiscellaneousExpenses,
			_                                         => throw new ArgumentOutOfRangeException(model.Type.ToString())
		};

		var parameter = new ResourceUsageUpdateFormViewModel.Parameter {
			Model = model,
			ResourceUsageUpdateViewModel = this,
			SkipDataCreation = skipDataCreation,
		};

		return Navigator.Navigate<ResourceUsageUpdateFormViewModel, ResourceUsageUpdateFormViewModel.Parameter>(
		                                                                                                        parameter,
		                                                                                                        ViewPresenterOptionsProvider.GetOptions(),
		                                                                                                        ct);
	}
}
