/*
 * Three private async methods of the drawing screen, sharing drawingModel, sceneObjects and the
 * screen parameter. SelectRootDevice maps a drawing sync id to its drawing set's root device, gets
 * or creates a device container, copies navigation context onto it, and then navigates to the
 * drawing screen. SelectMeasurementGroupSegments filters device objects to the devices of the
 * segment named AppResources.All. UpdateSourcePinState reloads cases with their state, recolors
 * case pins, copies states into the case pin models, and then rebuilds and redraws the scene.
 */
using LordaLin.Imms.Views;
using static LordaLin.Imms.Utilities.HasUserSessionExtensions;
using static Microsoft.Extensions.Logging.LogLevel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Models;
using LordaLin.Imms.Renderers.RenderObjects;
using LordaLin.Imms.Utilities;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
	private async Task SelectRootDevice(long syncId, DbContext dc, CancellationToken ct)
	{
		// The system id and name are copied from this container, so without it the method returns
		// before any query.
		if (ScreenParameter?.DeviceContainer == null)
		{
			Logger.LogWarning("{ScreenParameter} == null: {IsNull}", nameof(ScreenParameter), ScreenParameter == null);
			return;
		}

		// Only four columns are projected; an unknown sync id yields null and the method returns
		// without logging.
		var drawingEntity = await dc.Set<Drawing>()
			.AsNoTracking()
			.Select(it => new { it.Id, it.SyncId, it.Name, it.DrawingSetId })
			.FirstOrDefaultAsync(it => it.SyncId == syncId, ct);

		if (drawingEntity == null)
		{
			return;
		}

		if (drawingEntity.DrawingSetId == null)
		{
			Logger.LogWarning("Drawing {DrawingSyncId} has no drawing set id", drawingEntity.SyncId);
			return;
		}

		// A missing set and a set without a root device both give null here and are logged the
		// same way.
		var rootDeviceId = await dc.Set<DrawingSet>()
			.AsNoTracking()
			.Where(it => it.Id == drawingEntity.DrawingSetId.Value)
			.Select(it => it.RootDeviceId)
			.FirstOrDefaultAsync(ct);

		if (rootDeviceId == null)
		{
			Logger.LogWarning("Drawing {DrawingSyncId} has no root device id", drawingEntity.SyncId);
			return;
		}

		var rootDevice = await dc.Set<Device>()
			.Include(it => it.MaterializedPath)
			.Include(it => it.Parent)
			.AsNoTracking()
			.FirstOrDefaultAsync(it => it.Id == rootDeviceId.Value, ct);

		if (rootDevice == null)
		{
			Logger.LogWarning("Root device {RootDeviceId} not found for drawing {DrawingSyncId}", rootDeviceId, drawingEntity.SyncId);
			return;
		}

		// The root device's parent string, joined with " > ", is used only when the screen
		// parameter carries no system name.
		var deviceContainer = RecentScreenManager
			.GetOrNew(new DeviceContainer(
				ScreenParameter.DeviceContainer.SystemId,
				ScreenParameter.DeviceContainer.SystemSyncId,
				ScreenParameter.DeviceContainer.SystemName
				?? rootDevice.GetParentString(" > "),
				true,
				drawingEntity.Id,
				drawingEntity.SyncId,
				drawingEntity.Name,
				true));

		// The flag is read before the context is cleared; when true, the source case id and case
		// list JSON are put back after the clear.
		var preserveDirectPhoneCaseSourceNavigationContext = ShouldPreserveDirectPhoneCaseSourceNavigationContext();
		deviceContainer.ClearDirectSourceNavigationContext();
		deviceContainer.DrawingInSetSyncIds = drawingInSetIds;
		deviceContainer.BackStack = BackStack;
		deviceContainer.SelectedDrawingSet = drawingEntity.DrawingSetId;
		deviceContainer.SourceDrawingListParameter = ScreenParameter?.SourceDrawingListParameter;
		if (preserveDirectPhoneCaseSourceNavigationContext)
		{
			deviceContainer.SourceCaseId = sourceCaseId;
			deviceContainer.SourceCaseListParameterJson = sourceCaseListParameterJson;
		}

		// The event is not awaited, so navigation does not wait for its handlers.
		EventBus.Post(new NavigationPointChangeEvent(NavigationPoint.Drawing)).RunAndForget();

		// Null system or drawing ids are stored as 0.
		HasUserSession.SetSystemStoreData(
			deviceContainer.DeviceContainer.SystemId ?? 0,
			deviceContainer.DeviceContainer.DrawingId ?? 0);

		await Navigator.Navigate<DrawingViewModel, Parameter>(
			deviceContainer,
			ViewPresenterOptionsProvider.GetOptions(),
			ct);

		// This is skipped if Navigate throws or is cancelled.
		RecentScreenManager.UpdateOrder();
	}

	private async Task SelectMeasurementGroupSegments(CancellationToken ct)
	{
		// When a DrawingItemsTabContainerViewModel is already in the view store, no segment filter
		// is applied.
		if (Navigator.ViewPresenter.ViewModelStore.OfType<DrawingItemsTabContainerViewModel>().Any())
		{
			return;
		}

		var model = await DataActionExecutor.Run(new GetDeviceListFilterSegmentsAction
		{
			UserId = HasUserSession.UserSession.UserId,
			DeviceIds = drawingModel?.Devices?.Select(it => it.Id)
				.ToList() ?? [],
			WorkActivity = workActivity
		}, ct: ct);

		// The segment is matched by its localized display name; if no segment has that name,
		// nothing is filtered.
		var allSegment = model?.Segments.FirstOrDefault(it => it.Name == AppResources.All);

		if (allSegment == null)
		{
			return;
		}

		// Cancellation is checked after filtering but before the redraw, so a cancelled call can
		// leave the filter applied without a surface refresh.
		if (model?.DeviceIdsBySegmentId != null && model.DeviceIdsBySegmentId.TryGetValue(allSegment.Id, out var deviceIds))
		{
			FilterActiveEntities(DrawingObjectType.Device, deviceIds);
			ct.ThrowIfCancellationRequested();
			OnSurfaceChanged();
		}
	}

	private async Task UpdateSourcePinState(HashSet<long> caseIds, CancellationToken ct)
	{
		// A null or empty id set, or a model without pins, changes nothing.
		if (caseIds is not { Count: > 0 } || drawingModel?.DrawingPins == null)
		{
			return;
		}

		var cases = await DataActionExecutor.Run((dc, token) => dc.Set<SR>()
				.AsNoTracking()
				.Include(it => it.State)
				.Where(it => caseIds.Contains(it.Id))
				.ToListAsync(token),
			ct: ct);

		if (cases.Count == 0)
		{
			return;
		}

		var exceptSourcePin = sceneObjects.Items
			.OfType<PinObject>()
			.Where(it => it.EntityType == DrawingObjectType.Case)
			.ToArray();

		if (exceptSourcePin.Length == 0)
		{
			return;
		}

		var casesById = cases.ToDictionary(it => it.Id);

		// Only the first selected case pin counts. With none selected, colors and model states are
		// left unchanged and only the rebuild runs.
		var sourcePinIndex = Array.FindIndex(exceptSourcePin, it => it.IsSelected);
		if (sourcePinIndex >= 0)
		{
			var sourcePin = exceptSourcePin[sourcePinIndex];
			// The indexer throws if the selected pin's case was not among the loaded cases.
			var @case = casesById[sourcePin.EntityId];
			// A case without a state is drawn with Color.Red's ARGB value.
			sourcePin.UpdateBackgroundColor(@case.State?.Color.ToArgbColor() ?? System.Drawing.Color.Red.ToArgb());

			var drawingPins = drawingModel.DrawingPins!;
			var caseModelsById = new Dictionary<long, CaseDrawingPinModel>(drawingPins.Count);
			foreach (var pinModel in drawingPins.OfType<CaseDrawingPinModel>())
			{
				// TryAdd keeps the first model when two pin models share an entity id.
				caseModelsById.TryAdd(pinModel.EntityId, pinModel);
			}

			// Covers every case pin, including those ordered before the selected pin.
			for (var i = 0; i < exceptSourcePin.Length; i++)
			{
				var pin = exceptSourcePin[i];
				if (!casesById.TryGetValue(pin.EntityId, out var caseEntity))
				{
					continue;
				}

				// The selected pin is already colored, but its model state is still updated below.
				if (i != sourcePinIndex)
				{
					pin.UpdateBackgroundColor(caseEntity.State?.Color.ToArgbColor() ?? System.Drawing.Color.Red.ToArgb());
				}

				if (caseModelsById.TryGetValue(pin.EntityId, out var caseModel))
				{
					caseModel.State = caseEntity.State;
				}
			}
		}
		// The scene is rebuilt from snapshots of the current assemblies, labels and pins, taken by
		// type.
		UpdateSceneObjects([.. sceneObjects.Items.OfType<AssemblyObject>()],
			[.. sceneObjects.Items.OfType<LabelObject>()],
			[.. sceneObjects.Items.OfType<PinObject>()]);

		OnSurfaceChanged();
	}
}
