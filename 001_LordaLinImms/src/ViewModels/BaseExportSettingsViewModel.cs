/*
 * Base for export settings screens, holding the ids and list type to export and an ExportConfig
 * that each subclass assigns.
 */
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseExportSettingsViewModel : ViewModel
{
	protected readonly IHasUserSession HasUserSession;

	public List<long> SelectedIds { get; set; } = new();

	public ExportListType ExportListType { get; set; }

	[Reactive]
	private bool refreshUiToggle;

	public ExportConfiguration ExportConfig { get; protected set; } = null!; // abstract: each settings view model sets its own

	protected BaseExportSettingsViewModel(IHasUserSession hasUserSession)
	{
		HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
	}

	/// <summary>
	/// The toggle's value carries no meaning; flipping it raises a property change so bindings on
	/// it re-read the settings.
	/// </summary>
	protected void SetNeedsUiRefresh()
	{
		RefreshUiToggle = !RefreshUiToggle;
	}
}
