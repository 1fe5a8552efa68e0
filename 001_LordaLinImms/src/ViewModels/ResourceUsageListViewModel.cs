/*
 * A base for lists of material or miscellaneous resource usage. On activation, ModelType chooses
 * which permission flags decide whether the list is shown and whether items can be added or
 * edited. Any other type throws. Both commands are built from the shared can-execute subject and
 * the CanUpdateResourceUsage stream, and they open ResourceUsageUpdateViewModel. Subclasses fill
 * the list through SetItems and prepare new entries in
 * UpdateResourceUsageUpdateModelForCreateDisplay.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Views;
using System.Threading;

namespace LordaLin.Imms.ViewModels;

public abstract partial class ResourceUsageListViewModel : ViewModel
{
	private readonly IAnalyticsManager analyticsManager;
	private readonly IViewModelNavigator navigator;

	/// <summary>
	/// The update screen gets this stack only on Android phones. Elsewhere it gets an empty stack.
	/// </summary>
	public IImmutableStack<ViewModelBackStackEntry> BackStack { get; set; }

	[Reactive]
	private ResourceUsageListModel model;

	[Reactive]
	private bool shouldDisplayResourceUsageList;

	[Reactive]
	private TimeAndMaterialPermissions permissions;

	[Reactive]
	private bool canUpdateResourceUsage;

	/// <summary>
	/// Must be MaterialUsage or MiscellaneousUsage by the time the view activates, or OnActivated
	/// throws.
	/// </summary>
	public virtual ResourceUsageModelType ModelType { get; protected set; }

	public ReactiveCommand<Unit, Unit> AddNewResourceUsageCommand { get; }

	public ReactiveCommand<ResourceUsageModel, Unit> UpdateResourceUsageCommand { get; }

	/// <summary>
	/// The commands were created with this subject in the constructor. SetCanExecuteCommands links
	/// a caller's subject to it in both directions, so its values reach the commands.
	/// </summary>
	private BehaviorSubject<bool> canExecuteCommands = new(true);

	/// <summary>
	/// Holds the current two-way link. Assigning a new one disposes the old one, so only the
	/// subject from the latest SetCanExecuteCommands call stays linked.
	/// </summary>
	private readonly SerialDisposable canExecuteCommandsLink = new();

	protected ResourceUsageListViewModel(
		IAnalyticsManager analyticsManager
		, IViewModelNavigator navigator)
	{
		this.analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
		this.navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));

		AddNewResourceUsageCommand = LockableReactiveCommand.CreateFromLockableTask(DoCreateResourceUsageItemAsync,
			canExecuteCommands, this.WhenAnyValue(vm => vm.CanUpdateResourceUsage).ObserveOn(RxApp.MainThreadScheduler));

		UpdateResourceUsageCommand =
			LockableReactiveCommand.CreateFromLockableTask((ResourceUsageModel model, CancellationToken ct) => DoUpdateResourceUsageItemAsync(model, ct),
			canExecuteCommands, this.WhenAnyValue(vm => vm.CanUpdateResourceUsage).ObserveOn(RxApp.MainThreadScheduler));
	}

	protected override void OnActivated(CompositeDisposable disposables)
	{
		base.OnActivated(disposables);

		switch (ModelType)
		{
		case ResourceUsageModelType.MaterialUsage:
			// Example: TracksMaterialUsage true, CanUpdateMaterialUsage false and
			// HasMaterialUsageRecords true show the list, but CanUpdateResourceUsage stays false.
			// Without tracking, the list is hidden whatever the other flags are.
			this.WhenAnyValue(
					v => v.Permissions.TracksMaterialUsage,
					v => v.Permissions.CanUpdateMaterialUsage,
					v => v.Permissions.HasMaterialUsageRecords,
					(tracksMaterialUsage, canUpdateMaterialUsage, hasMaterialUsageRecords)
						=> tracksMaterialUsage && (canUpdateMaterialUsage || hasMaterialUsageRecords))
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(shouldDisplayResourceUsageList => ShouldDisplayResourceUsageList = shouldDisplayResourceUsageList)
				.DisposeWith(disposables);

			this.WhenAnyValue(v => v.Permissions.CanUpdateMaterialUsage)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(canUpdateMaterialUsage => CanUpdateResourceUsage = canUpdateMaterialUsage)
				.DisposeWith(disposables);

			break;
		// The same rule as the material case, applied to the miscellaneous-expense flags.
		case ResourceUsageModelType.MiscellaneousUsage:
			this.WhenAnyValue(
					v => v.Permissions.TracksMiscellaneousExpenses,
					v => v.Permissions.CanUpdateMiscellaneousExpenses,
					v => v.Permissions.HasMiscellaneousUsageRecords,
					(tracksMiscellaneousExpenses, canUpdateMiscellaneousExpenses, hasMiscellaneousUsageRecords)
						=> tracksMiscellaneousExpenses && (canUpdateMiscellaneousExpenses || hasMiscellaneousUsageRecords))
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(shouldDisplayResourceUsageList => ShouldDisplayResourceUsageList = shouldDisplayResourceUsageList)
				.DisposeWith(disposables);

			this.WhenAnyValue(v => v.Permissions.CanUpdateMiscellaneousExpenses)
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(canUpdateMiscellaneousExpenses => CanUpdateResourceUsage = canUpdateMiscellaneousExpenses)
				.DisposeWith(disposables);
			break;
		default:
			// The subscriptions are tied to this activation's disposables, so they are made again
			// on each activation.
			throw new ArgumentOutOfRangeException();
		}
	}

	protected void SetItems(IEnumerable<ResourceUsageModel> models)
	{
		// A new list model replaces Model on each call, rather than the existing model being
		// changed, so each call raises a change of Model.
		var updateModel = new ResourceUsageListModel();
		updateModel.ModelsSource.Set(models);
		Model = updateModel;
	}

	protected abstract void UpdateResourceUsageUpdateModelForCreateDisplay(ResourceUsageUpdateModel resourceUsageUpdateModel);

	public void SetCanExecuteCommands(BehaviorSubject<bool> canExecute)
	{
		// Subscribing pushes the caller's current value into canExecuteCommands first, and the
		// echo back is then dropped. Example: the caller sends false, which goes into
		// canExecuteCommands, which sends false back to the caller. The first DistinctUntilChanged
		// has just seen false, so the loop stops there.
		canExecuteCommandsLink.Disposable = new CompositeDisposable(
			canExecute.DistinctUntilChanged().Subscribe(canExecuteCommands.OnNext),
			canExecuteCommands.DistinctUntilChanged().Subscribe(canExecute.OnNext));
	}

	private async Task DoCreateResourceUsageItemAsync(CancellationToken ct = default)
	{
		var resourceUsageUpdateModel = new ResourceUsageUpdateModel();
		// The subclass fills in the new entry before it is logged and shown.
		UpdateResourceUsageUpdateModelForCreateDisplay(resourceUsageUpdateModel);

		await analyticsManager.Add(GetType(), AnalyticsEvents.ViewCreateResourceUsage, nameof(DoCreateResourceUsageItemAsync),
			AnalyticsEventProperties.WithProperty(nameof(resourceUsageUpdateModel.Uuid), resourceUsageUpdateModel.Uuid));

		await navigator.Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(
			new ResourceUsageUpdateViewModel.Parameter
			{
				Model = resourceUsageUpdateModel,
				BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
			}, ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
	}

	private async Task DoUpdateResourceUsageItemAsync(ResourceUsageModel model, CancellationToken ct = default)
	{
		// Items that are not editable are ignored: no analytics event and no navigation.
		if (!model.IsEditable)
			return;

		await analyticsManager.Add(GetType(), AnalyticsEvents.ViewUpdateResourceUsage, nameof(DoUpdateResourceUsageItemAsync),
			AnalyticsEventProperties.WithId(model.RelatedObjectId));

		await navigator.Navigate<ResourceUsageUpdateViewModel, ResourceUsageUpdateViewModel.Parameter>(
			new ResourceUsageUpdateViewModel.Parameter
			{
				Model = new ResourceUsageUpdateModel(model),
				BackStack = AppDeviceIdiom.IsAndroidPhone ? BackStack : ImmutableStack<ViewModelBackStackEntry>.Empty
			},
			ViewPresenterOptionsProvider.GetOptions(duplicateViewModelPolicy: DuplicateViewModelPolicy.Allow), ct);
	}
}
