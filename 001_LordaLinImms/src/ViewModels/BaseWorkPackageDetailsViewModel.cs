/*
 * Shared base for work package detail screens: it keeps the navigators, the work package id and
 * command availability, and it opens the drawing viewer for the package. Subclasses supply the
 * package name, may supply a P6 activity id, and implement RefreshAsync.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Utilities;
using System.Reactive.Subjects;

namespace LordaLin.Imms.ViewModels;

public abstract partial class BaseWorkPackageDetailsViewModel : ViewModel, IRefreshableViewModel, IDataLoadTimeoutViewModel
{
	protected readonly IViewModelNavigator Navigator;
	protected readonly IDrawingNavigator DrawingNavigator;

	[Reactive]
	private bool dataLoadTimedOut;

	protected BaseWorkPackageDetailsViewModel(IViewModelNavigator navigator, IDrawingNavigator drawingNavigator)
	{
		Navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
		DrawingNavigator = drawingNavigator ?? throw new ArgumentNullException(nameof(drawingNavigator));
	}

	public long WorkPackageId { get; set; }

	public BehaviorSubject<bool> CanExecuteCommands { get; set; }

	public abstract Task RefreshAsync(DataContext dc, CancellationToken ct = default);

	protected virtual string? GetP6ActivityId()
	{
		return null;
	}

	protected abstract string GetWorkPackageName();

	protected async Task DoDisplayDrawingForWorkPackageAsync(long drawingId, bool startSweep = false, CancellationToken ct = default)
	{
		// Outside a sweep, if the "CenterFrame" back stack head already shows this drawing,
		// nothing is opened; a sweep request always navigates.
		if (!startSweep && Navigator.ViewPresenter.FindBackStackHeadParameterByTag<DrawingViewModel.Parameter>("CenterFrame", out var p) && p.DeviceContainer.DrawingId == drawingId)
		{
			// Already diplaying this drawing
			return;
		}

		var p6ActivityId = GetP6ActivityId();

		// A null, empty or whitespace id counts as no P6 activity, so the label falls back to the
		// work package name.
		var isP6 = !String.IsNullOrWhiteSpace(p6ActivityId);

		// The viewer gets the package id and its label, and is told the request came from the
		// package details screen.
		await DrawingNavigator.DisplayDrawingViewerAsync(
			drawingId,
			options: new()
			{
				WorkPackageId = WorkPackageId,
				WorkPackageName = isP6 ? p6ActivityId! : GetWorkPackageName(),
				IsP6ActivityId = isP6,
				StartSweep = startSweep,
				CameFromWorkPackageDetails = true
			},
			ct: ct);
	}
}
