using LordaLin.Imms.Actions;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions
{
	public sealed class GenerateBatchDrawingsDownloadDataAction(
		IDrawingManager drawingManager,
		IDownloadManager downloadManager,
		ICollection<long>? drawingContractSyncIds = null)
		: BaseDrawingDataAction(drawingManager, downloadManager)
	{
		/// <summary>
		/// A null id list becomes an empty collection, so later code never has to check for null.
		/// </summary>
		private readonly ICollection<long> drawingContractSyncIds = drawingContractSyncIds ?? ArraySegment<long>.Empty;
		
		public ISet<long>? DrawingSyncIds { get; init; }

		/// <summary>
		/// The drawings asked for (all when no ids are given); when contracts are given, only those whose set is
		/// built from one of them.
		/// </summary>
		protected override Task<List<Drawing>> GetDrawingsAsync(DataContext dc, CancellationToken ct) =>
			dc.Set<Drawing>()
				.Include(it => it.FileMetaData)
				.Where(it => DrawingSyncIds == null || DrawingSyncIds.Contains(it.SyncId!.Value))
				.Where(it => drawingContractSyncIds.Count == 0
					|| it.DrawingSet.Contracts!.Any(c => drawingContractSyncIds.Contains(c.Contract!.SyncId!.Value)))
				.AsNoTrackingWithIdentityResolution()
				.ToListAsync(ct);
	}
}
