using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Models;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.ViewModels;

public partial class DrawingViewModel : BaseScreenViewModel<DrawingViewModel.Parameter>, IHasGoToOptions
{
#if RESOLVE_SCREEN_COPY // other version of the screen resolution: overrides an OnResolveScreen that no base declares, nothing calls it, and it uses DoResolveRightSideScreen and onDrawingSaved that are not declared
	/// <summary>
	/// Resolves the drawing screen. Returns false when the screen cannot be shown; the screen is
	/// closed first when a required record is missing or not reachable.
	/// </summary>
	public override async Task<bool> OnResolveScreen(LordaLin.Imms.Data.DataContext dc, System.Threading.CancellationToken ct2)
	{
		if (ScreenParameter is not { DeviceContainer: var deviceContainer })
		{
			Logger.LogWarning("{ScreenParameter} == null: {IsNull}", nameof(ScreenParameter), ScreenParameter == null);
			return false;
		}
		if (drawingModel is not { } drawingModel0)
		{
			Logger.LogWarning("{DrawingModel} == null", nameof(drawingModel));
			return false;
		}
		// The container's SystemId wins over the drawing model's RootDeviceId; if both are null
		// the id becomes 0 and the screen closes.
		var parentDeviceId = deviceContainer.SystemId ?? drawingModel0.RootDeviceId ?? default;
		if (parentDeviceId == 0L)
		{
			_ = await Navigator.Close(this, ct: ct2).ConfigureAwait(false);
			return false;
		}
		var parentDevice = await dc.Set<LordaLin.Imms.Data.Entities.Device>()
			.Where(it => !it.Disabled)
			.Where(it => it.MaterializedPath != null)
			.Select(it => new { it.Id, it.MaterializedPath.Path })
			.FirstOrDefaultAsync(it => it.Id == parentDeviceId, ct2).ConfigureAwait(false);
		var drawing = (parentDevice == null) ? null : await dc.Set<LordaLin.Imms.Data.Entities.Drawing>()
			.Include(it => it.FileMetaData)
			.Where(it => it.FileMetaData != null && it.DrawingSet != null)
			.Select(it => new { it.Id, it.SyncId, it.DrawingSet.RootDeviceId, it.FileMetaData.Digest })
			.FirstOrDefaultAsync(it => it.SyncId == ScreenParameter.DeviceContainer.DrawingSyncId, ct2).ConfigureAwait(false);
		if (drawing == null)
		{
			_ = await Navigator.Close(this, ct: ct2).ConfigureAwait(false);
			return false;
		}
		// parentDevice is non-null here because drawing is only queried when parentDevice exists.
		if (parentDevice!.Path == null)
		{
			Logger.LogWarning("ParentDevice.Path is null for device ID: {ParentDeviceId}", parentDeviceId);
			_ = await Navigator.Close(this, ct: ct2).ConfigureAwait(false);
			return false;
		}
		// Access holds only if the drawing's root device sits at or under the parent device in the
		// materialized path, so the path acts as a prefix match.
		var hasAccessToParentDevice = await dc.Set<LordaLin.Imms.Data.Entities.Device>()
			.Where(it => !it.Disabled)
			.Where(it => it.MaterializedPath != null)
			.AnyAsync(it => (long?)it.Id == drawing!.RootDeviceId && it.MaterializedPath.Path.StartsWith(parentDevice!.Path), ct2).ConfigureAwait(false);
		if (!hasAccessToParentDevice)
		{
			_ = await Navigator.Close(this, ct: ct2).ConfigureAwait(false);
			return false;
		}
		// The model may have changed during the awaits above; a stale model stops resolution
		// without closing.
		if (!IsDrawingModelCurrent(drawingModel0))
		{
			return false;
		}
		// A missing digest on either side cannot be compared, so the view is refreshed as if
		// current.
		if (drawingModel0.Digest == null)
		{
			Logger.LogWarning("DrawingModel.Digest is null for drawing model: {DrawingModelId}", drawingModel0.Id);
			await RefreshAsync(dc, ct2).ConfigureAwait(false);
			await DoResolveRightSideScreen(ct2).ConfigureAwait(false);
		}
		else if (drawing!.Digest == null)
		{
			Logger.LogWarning("Drawing.Digest is null for drawing: {DrawingId}", drawing!.Id);
			await RefreshAsync(dc, ct2).ConfigureAwait(false);
			await DoResolveRightSideScreen(ct2).ConfigureAwait(false);
		}
		else if (!System.MemoryExtensions.SequenceEqual((ReadOnlySpan<byte>)drawingModel0.Digest, (ReadOnlySpan<byte>)drawing.Digest))
		{
			var pc = await ProgressContextExtensions.DisplayProgressAsync(base.Navigator, ct: ct2).ConfigureAwait(false);
			pc.Report(AppResources.DownloadingDrawing);
			// Checked again after showing progress, since that await can outlast the current
			// model.
			if (!IsDrawingModelCurrent(drawingModel0))
			{
				await pc.DisposeAsync().ConfigureAwait(false);
				return false;
			}
			if (drawing.SyncId != null && drawingManager.Exists(drawing.SyncId.Value))
			{
				await DataActionExecutor.Run(RefreshAsync, DisposeToken).ConfigureAwait(false);
				await DoResolveRightSideScreen(DisposeToken).ConfigureAwait(false);
				await pc.DisposeAsync().ConfigureAwait(false);
			}
			else
			{
				// The drawing is not stored locally yet; the display event is posted again once it
				// is saved.
				onDrawingSaved = syncId =>
				{
					EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, this.GetType()))
						.RunAndForget();
				};
				await pc.DisposeAsync().ConfigureAwait(false);
			}
		}
		else
		{
			await RefreshAsync(dc, ct2).ConfigureAwait(false);
			await DoResolveRightSideScreen(ct2).ConfigureAwait(false);
		}
		// Posted on every successful path, including while a download is still pending.
		EventBus.Post(new DeviceContainerDisplayEvent(ScreenParameter.DeviceContainer, this.GetType())).RunAndForget();
		return true;
	}
#endif
}
