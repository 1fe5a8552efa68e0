namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseCaseListViewModel<TParameter> : ScreenViewModelWithContractFilter<TParameter>, IViewModelWithEntityDetails, IInfiniteScrollLoader, IExportableListViewModel where TParameter : BaseCaseListParameter, new()
{

#if REACTIVE_PROPERTY_COPY // one-of-several copy: BaseCaseListViewModel.cs builds these from its [Reactive] fields
	[Reactive] public partial bool SortAscending { get; set; }

	[MemberNotNull(nameof(summaryBarModel))]
	[Reactive]
	public partial EntityListSummaryBarModel SummaryBarModel { get; set; } = new EntityListSummaryBarModel();

	[Reactive] public partial bool ShouldDisplayRefreshCategoryCaseButton { get; set; }
	[Reactive] public partial bool HasNoCases { get; set; }
	[MemberNotNull(nameof(noCasesText))]
	[Reactive]
	public partial string NoCasesText { get; set; }

	[Reactive] public partial bool CanCreateCase { get; set; }
	[Reactive] public partial bool CanRefreshCases { get; set; }

    [Reactive]
	public partial SKRect? LastViewport { get; set; }

	[MemberNotNull(nameof(groupingButtonTitle))]
	[Reactive]
	public partial string GroupingButtonTitle { get; set; } = StaticGroupingOptions.ByCategory.Title;

	[MemberNotNull(nameof(contractButtonTitle))]
	[Reactive]
	public partial string ContractButtonTitle { get; set; } = "Contract";
	[MemberNotNull(nameof(stateButtonTitle))]
	[Reactive]
	public partial string StateButtonTitle { get; set; } = "Status";
	[MemberNotNull(nameof(categoryButtonTitle))]
	[Reactive]
	public partial string CategoryButtonTitle { get; set; } = "Category";
	[MemberNotNull(nameof(symptomButtonTitle))]
	[Reactive]
	public partial string SymptomButtonTitle { get; set; } = "Issue";
	[MemberNotNull(nameof(assigneeButtonTitle))]
	[Reactive]
	public partial string AssigneeButtonTitle { get; set; } = "Assignee";
	[MemberNotNull(nameof(priorityButtonTitle))]
	[Reactive]
	public partial string PriorityButtonTitle { get; set; } = "Priority";
	[MemberNotNull(nameof(locationButtonTitle))]
	[Reactive]
	public partial string LocationButtonTitle { get; set; } = "Location";
	[MemberNotNull(nameof(createdButtonTitle))]
	[Reactive]
	public partial string CreatedButtonTitle { get; set; } = "Created";
	[MemberNotNull(nameof(updatedOnButtonTitle))]
	[Reactive]
	public partial string UpdatedOnButtonTitle { get; set; } = "Updated";
	[MemberNotNull(nameof(dueDateButtonTitle))]
	[Reactive]
	public partial string DueDateButtonTitle { get; set; } = "Due Date";
	[MemberNotNull(nameof(systemButtonTitle))]
	[Reactive]
	public partial string SystemButtonTitle { get; set; } = "System";
#endif


	#region StatePicker
	private async Task DoShowStatePickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowStatePicker", nameof(DoShowStatePickerAsync));
		var items = new List<ItemPickerListViewModel.PickerItem>();
		HashSet<long>? defaultIds = null;
		await DataActionExecutor.Run(async (dc, ct) =>
		{
			var states = await GetStatesAsync(dc, ct);
			items = [.. states.Select(it => new ItemPickerListViewModel.PickerItem(it.Id, it.Name, null, statusArgbColor: it.Color.ToArgbColor()))];
			// Default ids come from the same state list as the items, so they refer only to states
			// the picker shows.
			defaultIds = GetDefaultSelectedStateIds(states);
		}, ct);
		// Items stay empty if the data action produced nothing, and defaultIds then stays null.
		List<ItemPickerListViewModel.PickerItem> statePickerItems = items;
		var results = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new PickerConfig
		{
			Title = "Status", SelectedIds = SrStateIds, DefaultIds = defaultIds,
			Items = statePickerItems, AccessibilityIdentifier = AppConstants.CaseListStateFilterButtonIdentifier
		}, ct);
		// The new selection is stored before the background reload reads SrStateIds for the title
		// and filter.
		SrStateIds = results;

		// Runs afterwards so as to not keep the picker open while the data set is reloaded
		DataActionExecutor.Run(async (dc, ct) =>
		{
			var title = await PickerTitleResolver.GetButtonTitle<SRState>(dc, SrStateIds, "Status", AppResources.Statuses, ct: ct);
			StateButtonTitle = title;
			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget(false);
	}
	#endregion StatePicker

	#region AssigneePicker
	private async Task DoShowAssigneePickerAsync(CancellationToken ct)
	{
		await EventBus.PostAnalyticsEvent(GetType(), "BaseCaseListViewShowAssigneePicker", nameof(DoShowAssigneePickerAsync));
		var items = await DataActionExecutor.Run(async (dc, ct) =>
		{
			var contractIds = await ResolveContractIdsFromFiltersAsync(dc, ct);
			return await GetAssigneePickerItemsAsync(dc, contractIds, ct);
		}, ct);
		var results = await PickerFilterSelectionResolver.GetFilterSelectionsAsync(Navigator, new PickerConfig
		{
			Title = "Assignee", SelectedIds = AssigneeIds, Items = items, AccessibilityIdentifier = AppConstants.CaseListAssigneeFilterButtonIdentifier
		}, ct);
		AssigneeIds = results;

		// Runs afterwards so as to not keep the picker open while the data set is reloaded
		DataActionExecutor.Run(async (dc, ct) =>
		{
			AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, AssigneeIds, "Assignee", AppResources.Assignees, ct: ct);
			await DoFilterListAsync(dc, ct);
		}, DisposeToken).RunAndForget(false);
	}

	private async Task<ISet<long>> ResolveContractIdsFromFiltersAsync(DataContext dc, CancellationToken ct)
	{
		var contractIds = GetEffectiveContractIds();
		// With no systems selected the assignee list depends only on the effective contract ids.
		if (SystemIds.Count == 0)
		{
			return contractIds;
		}

		var contractsForSystems = await DeviceContractQueries.GetContractIdsForDeviceIdsAsync(dc, SystemIds, ct);
		// An empty system lookup keeps the contract filter as is; otherwise the system's contracts
		// are intersected with it, so assignees narrow when systems are chosen.
		return contractsForSystems.Count == 0 ? contractIds : contractIds.Intersect(contractsForSystems).ToHashSet();
	}
	#endregion AssigneePicker

	#region DueDatePicker
	private void UpdateDueDateButtonTitle()
	{
		var title = DueDate.DueDateToReadableString();
		// Keeps the current caption when the due date gives no readable text;
		// UpdateAllButtonsAsync, by contrast, assigns the text directly.
		DueDateButtonTitle = string.IsNullOrEmpty(title) ? DueDateButtonTitle : title;
	}
	#endregion DueDatePicker

	#region Created
	private void SetCreatedTitle()
	{
		// Zero days means no filter, so the default caption is restored.
		if (CreatedDays == 0)
		{
			CreatedButtonTitle = "Created";
		}
		else if (CreatedDays == long.MaxValue && CreatedDaysCustomDate != null)
		{
			CreatedButtonTitle = CreatedDaysCustomDate.Value.ToShortDateString();
		}
		else
		{
			var title = TimeSpanToString(CreatedDays);
			// An empty span text keeps the previous caption instead of blanking the button.
			CreatedButtonTitle = string.IsNullOrEmpty(title) ? CreatedButtonTitle : title;
		}
	}
	#endregion Created

	#region UpdatedOn
	private void SetUpdatedOnTitle()
	{
		if (UpdatedOnDays == 0)
		{
			UpdatedOnButtonTitle = "Updated";
		}
		else if (UpdatedOnDays == long.MaxValue && UpdatedDaysCustomDate != null)
		{
			UpdatedOnButtonTitle = UpdatedDaysCustomDate.Value.ToShortDateString();
		}
		else
		{
			var title = TimeSpanToString(UpdatedOnDays);
			// An empty span text keeps the previous caption.
			UpdatedOnButtonTitle = string.IsNullOrEmpty(title) ? UpdatedOnButtonTitle : title;
		}
	}
	#endregion UpdatedOn

	private void SetCreatedDaysCustomDate(DateTime? createdDaysCustomDate)
	{
		CreatedDaysCustomDate = createdDaysCustomDate;
	}

	private void SetUpdatedDaysCustomDate(DateTime? updatedDaysCustomDate)
	{
		UpdatedDaysCustomDate = updatedDaysCustomDate;
	}

	/// <summary>
	/// Recomputes every filter caption from the stored selections, for example after filters are
	/// restored; each call awaits the data context in turn.
	/// </summary>
	protected async Task UpdateAllButtonsAsync(DataContext dc, CancellationToken ct = default)
	{
		await UpdateGroupingButtonTitle(dc, ct);
		ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, "Contract", AppResources.Contracts, ct: ct);
		CategoryButtonTitle = await PickerTitleResolver.GetButtonTitle<SRCategory>(dc, SrCategoryIds, "Category", AppResources.Categories, ct: ct);
		StateButtonTitle = await PickerTitleResolver.GetButtonTitle<SRState>(dc, SrStateIds, "Status", AppResources.Statuses, ct: ct);
		// Priorities are resolved with checkDuplicateNames set, unlike the other filters.
		PriorityButtonTitle = await PickerTitleResolver.GetButtonTitle<Priority>(dc, PriorityIds, "Priority", AppResources.Priorities, checkDuplicateNames: true, ct: ct);
		SymptomButtonTitle = await PickerTitleResolver.GetButtonTitle<Symptom>(dc, SymptomIds, "Issue", AppResources.Issues, ct: ct);
		SystemButtonTitle = await PickerTitleResolver.GetButtonTitle<Device>(dc, SystemIds, "System", AppResources.Systems, ct: ct);
		LocationButtonTitle = await PickerTitleResolver.GetButtonTitle<Location>(dc, LocationIds, "Location", AppResources.Locations, ct: ct);
		AssigneeButtonTitle = await PickerTitleResolver.GetButtonTitle<User>(dc, AssigneeIds, "Assignee", AppResources.Assignees, ct: ct);
		SetCreatedTitle();
		SetUpdatedOnTitle();
		DueDateButtonTitle = DueDate.DueDateToReadableString();
	}

	/// <summary>
	/// Recomputes the contract caption alone, as UpdateAllButtonsAsync does for every filter.
	/// </summary>
	private async Task UpdateContractButton(DataContext dc, CancellationToken ct = default)
	{
		ContractButtonTitle = await PickerTitleResolver.GetButtonTitle<Contract>(dc, ContractIds, "Contract", AppResources.Contracts, ct: ct);
	}
}
