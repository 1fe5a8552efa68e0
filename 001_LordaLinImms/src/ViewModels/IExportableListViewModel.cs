/*
 * Contract for list view models whose items can be exported. An implementer names its export list
 * type and builds an export model asynchronously from a data context and export configuration. A
 * default method tells the rest of the app, through the event bus, whether export should be shown.
 */
using System.Threading;
using System.Threading.Tasks;

using LordaLin.Imms.Data;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.ViewModels;

/// <summary>
/// Provides methods for list view model that allow exporting of items.
/// </summary>
public interface IExportableListViewModel
{
	#region Properties

	ExportListType ExportListType { get; }

	#endregion

	#region Methods
	Task<BaseExportModel> DoExportItemsAsync(DataContext dc, ExportConfiguration config, CancellationToken ct = default);
	#region Default Methods
	/// <summary>
	/// As a default interface method, this is reachable only through an IExportableListViewModel
	/// reference, not on the implementing class itself.
	/// </summary>
	public void OnDisplayExport(IEventBus eventBus, bool isVisible)
	{
		eventBus.Post(new DisplayExportEvent(isVisible));
	}
	#endregion 	// Default Methods
	#endregion 	// Methods
}
