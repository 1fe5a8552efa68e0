using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// A list view-model whose rows can be selected for a bulk action. The selection itself is kept by
/// the ObjectSelectionManager under SelectedObjectType; the view-model keeps the ids it lists
/// (AllSelectableIds) and the state its view shows (all selected, bulk update possible).
/// </summary>
public interface IIsSelectable
{
	IObjectSelectionManager ObjectSelectionManager { get; }
	SelectedObjectType SelectedObjectType { get; }
	ICollection<long> AllSelectableIds { get; set; }
	bool AreAllSelected { get; set; }
	bool CanBulkUpdate { get; set; }
	/// <summary>
	/// Flipped to have the view reload its rows' selection state.
	/// </summary>
	bool ViewReloadToggle { get; set; }

	bool IsSelected(long id) => ObjectSelectionManager.IsSelected(SelectedObjectType, id);

	Action GetSelectionToggleAction(long id) => () => ObjectSelectionManager.ToggleSelection(SelectedObjectType, id);

	void ToggleSelectAll()
	{
		if (AreAllSelected)
			ObjectSelectionManager.Deselect(SelectedObjectType, AllSelectableIds);
		else
			ObjectSelectionManager.Select(SelectedObjectType, AllSelectableIds);
	}

	void DeselectAll() => ObjectSelectionManager.DeselectAll(SelectedObjectType);

	void OnSelectionChanged(object? sender, SelectionEventArgs e)
	{
		if (e.Type != SelectedObjectType)
			return;

		CanBulkUpdate = ObjectSelectionManager.GetSelected(SelectedObjectType).Count != 0;
		AreAllSelected = AllSelectableIds.Count != 0 && ObjectSelectionManager.AreSelected(SelectedObjectType, AllSelectableIds);
		ViewReloadToggle = !ViewReloadToggle;
	}

	void UpdateAllSelectableIds(ICollection<long> ids)
	{
		AllSelectableIds = ids;
		AreAllSelected = ids.Count != 0 && ObjectSelectionManager.AreSelected(SelectedObjectType, ids);
	}
}
