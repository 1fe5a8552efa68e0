/*
 * Finds enabled, non-reference devices whose linked asset matches a full-text search over name,
 * tag and serial number. A column-scoped query is built first, and an empty one short-circuits to
 * an empty set. Devices are joined to the FTS asset rows by asset id, ordered by rank and
 * projected with snippets. BuildDeviceModelsAsync then turns each hit into a model through the
 * supplied lambda. Any failure is logged, tracked and yields an empty set.
 */
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Entities.FTS;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingDevicesAction(IServiceProvider serviceProvider)
  : SearchAction(serviceProvider), IDataAction<ICollection<DeviceSearchListModel>> {
  public virtual async Task<ISet<DeviceSearchListModel>> ExecuteAsync(DbContext dc, CancellationToken ct) {
    try {
      ct.ThrowIfCancellationRequested();
      var nameColumn = "name";
      var nameColumnIndex = "0";
      var tagColumn = "tag";
      var tagColumnIndex = "1";
      var serialNumColumn = "serialNum";
      var serialNumColumnIndex = "2";
      // Each index string gives that column's position in the name, tag, serialNum order used
      // here, so the Snippet calls below read the intended column.
      var columnSearchQuery = GetSearchQueryForColumns([nameColumn, tagColumn, serialNumColumn]);

      if (string.IsNullOrWhiteSpace(columnSearchQuery)) {
        return new HashSet<DeviceSearchListModel>();
      }

      // Ordering by rank before Take(100) keeps the 100 best-ranked matches rather than an
      // arbitrary 100. Each column gets a bold-marked snippet sized by HighlightSize and a plain
      // one sized by SnippetSize.
      var assetDeviceQuery = dc.Set<Device>()
        .Where(device => !device.Disabled && !device.SyncStatus.HasFlag(DataSyncStatus.IsReference) && device.AssetId.HasValue)
        .Join(dc.Set<FTS_Asset>().Where(fts => fts.Match == columnSearchQuery), device => device.AssetId!.Value, fts => fts.RowId, (device, fts) => new { device, fts })
        .OrderBy(pair => pair.fts.Rank)
        .Select(pair => new AssetDeviceResult(
          pair.device.Id,
          pair.fts.Rank,
          DataContext.Snippet(pair.fts.Match, nameColumnIndex, "<b>", "</b>", "...", HighlightSize),
          DataContext.Snippet(pair.fts.Match, tagColumnIndex, "<b>", "</b>", "...", HighlightSize),
          DataContext.Snippet(pair.fts.Match, serialNumColumnIndex, "<b>", "</b>", "...", HighlightSize),
          DataContext.Snippet(pair.fts.Match, nameColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize),
          DataContext.Snippet(pair.fts.Match, tagColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize),
          DataContext.Snippet(pair.fts.Match, serialNumColumnIndex, string.Empty, string.Empty, string.Empty, SnippetSize)
        ))
        .Take(100);

      var assetDeviceMatches = await assetDeviceQuery.AsNoTracking().ToListAsync(ct);

      return await BuildDeviceModelsAsync(dc, assetDeviceMatches, (device, match, searchQuery) => new DeviceSearchListModel(device) {
        FieldSnippets = new[] { match.NameSnippet, match.TagSnippet, match.NumberSnippet }.FilterValid(searchQuery),
        AssetName = match.NameMatch,
        AssetTag = match.TagMatch,
        AssetNumber = match.NumberMatch,
      }, SearchQuery, ct);
    } catch (Exception ex) {
      // Cancellation thrown at the top of the try also lands here, so callers get an empty set
      // rather than an exception.
      logger.LogError(ex, "Failed to resolve devices with matching assets");
      CrashHelper.TrackError(ex);
      return new HashSet<DeviceSearchListModel>();
    }
  }
}
