using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Actions.Search.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models.Search;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;

// ReSharper disable TemplateIsNotCompileTimeConstantProblem

namespace LordaLin.Imms.Actions.Search;

public partial class GetMatchingAssetsAction : SearchAction, IDataAction<ICollection<AssetSearchListModel>>
{
  private const string TypeName = nameof(GetMatchingAssetsAction);

  private readonly ILogger logger = Logging.GetLogger<GetMatchingAssetsAction>();

  public GetMatchingAssetsAction(string searchQuery, char[]? delimiters = null)
    : base(searchQuery, delimiters)
  {
  }

  public async Task<ICollection<AssetSearchListModel>> Execute(DataContext dc, CancellationToken ct = default)
  {
    ArgumentNullException.ThrowIfNull(dc);
    ct.ThrowIfCancellationRequested();

    long totalWatchStartTimestamp = Stopwatch.GetTimestamp();
    this.logger.LogInformation("Executing {TypeName} ...", TypeName);

    // Short-circuits on an empty asset table so none of the per-source queries below run; the
    // caller still gets an empty, non-null list.
    if (!await dc.Set<Asset>().AnyAsync(ct))
    {
      this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
      return new List<AssetSearchListModel>();
    }

    var matchingAssets = await this.ResolveAssetAsync(dc, ct);
    int directMatchCount = matchingAssets.Count;

    // A full first page of direct matches is returned as is, so the slower attribute and substring
    // searches are skipped entirely. Fewer than 100 direct matches always falls through to them.
    if (matchingAssets.Count >= 100)
    {
      this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
      return matchingAssets;
    }

    // The sources are merged by set union in this order, so an asset found twice keeps whichever
    // model the set already holds. Whether two models for one asset count as equal depends on the
    // equality of AssetSearchListModel.
    matchingAssets.UnionWith(await this.ResolveAssetsWithMatchingModelAsync(dc, ct));
    matchingAssets.UnionWith(await this.ResolveAssetsWithMatchingTypeAsync(dc, ct));
    matchingAssets.UnionWith(await this.ResolveAssetsWithCustomFieldsAsync(dc, ct));
    matchingAssets.UnionWith(await this.ResolveAssetsWithMatchingUpdateDescriptionAsync(dc, ct));

    // The substring budget is counted against direct matches only, not the attribute matches
    // merged above. Example: 30 direct matches give a budget of 70 even if 50 more came from
    // models and types, so the final set can exceed 100.
    matchingAssets.UnionWith(await this.GetIdentitySubstringMatchesAsync(
          dc,
          matchingAssets.Select(model => model.Id).ToHashSet(),
          100 - directMatchCount,
          ct));

    this.logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalWatchStartTimestamp));
    return matchingAssets;
  }

#if ASSET_SUBSTRING_SQL_COPY // other version: its tables assets and identity aren't in this schema (Asset, FTS_Asset); GetMatchingAssetsAction.IdentitySubstringMatches.cs searches the identity columns by substring
  /// <summary>
  /// Runs raw SQL through FromSqlInterpolated and then composes the substring filter, exclusion,
  /// Take and projection on top of it. The raw query must keep returning whole rows from assets for
  /// that composition to work.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetsBySubstringAsync(DbContext dc, ISet<long> excludedIds, int count, CancellationToken ct)
  {
    var substringMatches = await dc.Set<Asset>().FromSqlInterpolated(
        $"""
         SELECT * FROM assets
         WHERE id IN (SELECT id FROM identity)
         """)
      .Where(asset => SubstringPatterns.All(pattern => EF.Functions.Like(asset.Name, pattern, LikeEscapeCharacter)
        || EF.Functions.Like(asset.Tag, pattern, LikeEscapeCharacter)
        || EF.Functions.Like(asset.SerialNum, pattern, LikeEscapeCharacter)))
      .Where(asset => !excludedIds.Contains(asset.Id))
      .Take(count)
      .AsNoTracking()
      .AsSingleQuery()
      .Select(asset => new
      {
        asset.Id,
        asset.Name,
        asset.Tag,
        asset.SerialNum,
        asset.CostCode,
        asset.Job,
      })
      .ToArrayAsync(ct);

    // Highlighting is applied to name, tag and serial number only; cost code and job are copied
    // unchanged.
    return substringMatches.Select(match => new AssetSearchListModel(
        match.Id,
        HighlightSubstring(
          match.Name,
          this.QueryFragments))
      {
        IdSnippets = new[] { match.Name, match.Tag, match.SerialNum }.FilterValid(SearchQuery),
        IsIdentitySubstringMatch = true,
        Tag = HighlightSubstring(
          match.Tag,
          this.QueryFragments),
        SerialNum = HighlightSubstring(
          match.SerialNum,
          this.QueryFragments),
        CostCode = match.CostCode,
        Job = match.Job
      })
      .ToHashSet();
  }
#endif

#if ASSET_ITEM_MODEL_COPY // other version: these resolvers query ItemModel, ItemTypeModel and SearchExtensions.IEquals/AREquals/Defined, which this project doesn't have; the #else part queries this project's full-text tables as GetMatchingAssetsAction.DirectMatchesGetData/.ModelMatches/.TypeMatches.cs do
  /// <summary>
  /// Direct matches compare the query exactly against the id and each identity column. This result
  /// is not capped, so it can hold more than 100 assets; Execute then returns early when the
  /// count is 100 or more.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetAsync(DbContext dc, CancellationToken ct)
  {
    var directMatches = await dc.Set<Asset>()
      .Where(asset => SearchExtensions.AREquals(asset.Id, SearchQuery)
        || SearchExtensions.IEquals(asset.Name, SearchQuery)
        || SearchExtensions.IEquals(asset.Tag, SearchQuery)
        || SearchExtensions.IEquals(asset.SerialNum, SearchQuery)
        || SearchExtensions.IEquals(asset.CostCode, SearchQuery)
        || SearchExtensions.IEquals(asset.Job, SearchQuery))
      .ToArrayAsync(ct);

    var assetIds = directMatches.Select(asset => (long)asset.Id).ToArray();

    // An empty result returns a fresh set without building any models.
    if (assetIds.Length == 0) return new HashSet<AssetSearchListModel>();

    return CreateAssetSearchListModels(
        directMatches,
        asset => new DirectAssetMatch(
          asset.Id,
          SearchExtensions.IEquals(asset.Name, SearchQuery) ? 1
            : SearchExtensions.IEquals(asset.Tag, SearchQuery) ? 1
            : SearchExtensions.IEquals(asset.SerialNum, SearchQuery) ? 1
            : SearchExtensions.IEquals(asset.CostCode, SearchQuery) ? 1
            : SearchExtensions.IEquals(asset.Job, SearchQuery) ? 1
            : 1,
          asset.Name,
          asset.Tag,
          asset.SerialNum,
          asset.CostCode,
          asset.Job,
          asset.Name,
          asset.Tag,
          asset.SerialNum,
          asset.CostCode,
          asset.Job))
      .ToHashSet();
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingModelAsync(DbContext dc, CancellationToken ct)
  {
    return await this.BuildAssetModelsAsync(
      dc,
      await dc.Set<ItemModel>()
        .Where(model => SearchExtensions.Defined(model.Search)
          && model.Search!.Query == SearchQuery
          && model.ItemType == (long)ItemType.Asset)
        .Select(model => new AttributeAssetMatch(
          model.TargetId,
          model.Search!.Rank,
          nameof(ItemModel),
          nameof(ItemModel.Description),
          null,
          model.Description))
        .ToArrayAsync(ct),
      (asset, match, searchQuery) => this.CreateAttributeMatchModel(
        asset,
        match,
        searchQuery,
        "Model",
        match.Value),
      SearchQuery,
      ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingTypeAsync(DbContext dc, CancellationToken ct)
  {
    return await this.BuildAssetModelsAsync(
      dc,
      await dc.Set<ItemTypeModel>()
        .Where(model => SearchExtensions.Defined(model.Search)
          && model.Search!.Query == SearchQuery
          && model.ItemType == (long)ItemType.Asset)
        .Select(model => new AttributeAssetMatch(
          model.TargetId,
          model.Search!.Rank,
          nameof(ItemModel),
          nameof(ItemModel.Description),
          null,
          model.Description))
        .ToArrayAsync(ct),
      (asset, match, searchQuery) => this.CreateAttributeMatchModel(
        asset,
        match,
        searchQuery,
        "Type",
        match.Value),
      SearchQuery,
      ct);
  }

#else
  /// <summary>
  /// Full-text matches on name, tag, serial number, cost code and job (FTS_Asset columns 0-4) of
  /// non-reference assets, the best 100 by rank.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetAsync(DbContext dc, CancellationToken ct)
  {
    var directMatches = await this.MatchingRows(dc.Set<FTS_Asset>())
      .Join(
        dc.Set<Asset>().Where(asset => !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
        fts => fts.RowId,
        asset => asset.Id,
        (fts, asset) => fts)
      .OrderBy(fts => fts.Rank)
      .Take(100)
      .Select(fts => new DirectAssetMatch(
        fts.RowId,
        fts.Rank,
        DataContext.Snippet(fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(fts.Match, "2", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(fts.Match, "3", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(fts.Match, "4", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
        DataContext.Snippet(fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize),
        DataContext.Snippet(fts.Match, "2", string.Empty, string.Empty, string.Empty, SnippetSize),
        DataContext.Snippet(fts.Match, "3", string.Empty, string.Empty, string.Empty, SnippetSize),
        DataContext.Snippet(fts.Match, "4", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAssetModelsAsync(
      dc,
      directMatches,
      (asset, match, searchQuery) => new AssetSearchListModel(asset.Id, HighlightSubstring(asset.Name, this.QueryFragments))
      {
        IdSnippets = new[] { match.NameSnippet, match.TagSnippet, match.SerialNumSnippet }.FilterValid(searchQuery),
        FieldSnippets = new[] { match.CostCodeSnippet, match.JobSnippet }.FilterValid(searchQuery),
        Tag = match.TagMatch,
        SerialNum = match.SerialNumMatch,
        CostCode = match.CostCodeMatch,
        Job = match.JobMatch
      },
      SearchQuery,
      ct);
  }

  /// <summary>
  /// Non-reference assets whose model matches on name or clear name (FTS_AssetModel columns 0-1).
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingModelAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_AssetModel>())
      .Join(
        dc.Set<Asset>().Where(asset => asset.ModelId.HasValue && !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
        fts => fts.RowId,
        asset => asset.ModelId!.Value,
        (fts, asset) => new { fts, asset.Id })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new ModelAssetResult(
        it.Id,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "1", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize),
        DataContext.Snippet(it.fts.Match, "1", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAssetModelsAsync(
      dc,
      matches,
      (asset, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { match.NameSnippet, match.ClearNameSnippet }.FilterValid(searchQuery),
        ModelName = match.NameMatch,
        ModelClearName = match.ClearNameMatch
      },
      SearchQuery,
      ct);
  }

  /// <summary>
  /// Non-reference assets whose model's type name matches (FTS_AssetType column 0).
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingTypeAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_AssetType>())
      .Join(
        dc.Set<AssetModel>().Where(model => model.TypeId.HasValue),
        fts => fts.RowId,
        model => model.TypeId!.Value,
        (fts, model) => new { fts, ModelId = model.Id })
      .Join(
        dc.Set<Asset>().Where(asset => asset.ModelId.HasValue && !asset.SyncStatus.HasFlag(DataSyncStatus.IsReference)),
        it => it.ModelId,
        asset => asset.ModelId!.Value,
        (it, asset) => new { it.fts, asset.Id })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new RelatedAssetMatch(
        it.Id,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAssetModelsAsync(
      dc,
      matches,
      (asset, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { match.Snippet }.FilterValid(searchQuery),
        ModelTypeName = match.Match
      },
      SearchQuery,
      ct);
  }
#endif

  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithCustomFieldsAsync(DbContext dc, CancellationToken ct)
  {
    // Honours cancellation before the four field queries start; each query also takes the token.
    ct.ThrowIfCancellationRequested();

    // The four field kinds are queried one after another on the same context, since a DbContext
    // does not allow concurrent operations.
    var stringFieldAssets = await this.ResolveAssetStringFieldsAsync(dc, ct);
    var doubleFieldAssets = await this.ResolveAssetDoubleFieldsAsync(dc, ct);
    var longFieldAssets = await this.ResolveAssetLongFieldsAsync(dc, ct);
    var fileFieldAssets = await this.ResolveAssetFileFieldsAsync(dc, ct);
    var result = new HashSet<AssetSearchListModel>(stringFieldAssets);

    result.UnionWith(doubleFieldAssets);
    result.UnionWith(longFieldAssets);
    result.UnionWith(fileFieldAssets);
    return result;
  }

#if ASSET_ITEM_MODEL_COPY // other version: these resolvers query ModelData, TypeData, FileData, ModelValueModel, TypeValueModel, UpdateDescriptionModel, UpdateEventModel and CreateAttributeMatchModel, which this project doesn't have; the #else part queries this project's full-text tables as GetMatchingAssetsAction.DoubleFieldMatches/.FileFieldsExecute/.LongFieldMatches/.StringFieldsRun/.UpdateExecuteAndMatchInterface.cs do
  private async Task<ISet<AssetSearchListModel>> ResolveAssetStringFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var modelAssets = dc.Set<ModelData<long, string>>()
      .Where(data => data.Value!= null && data.Value.Contains(SearchQuery))
      .Join(
        dc.Set<ModelValueModel>(),
        data => data.ModelValueModelId,
        modelValueModel => modelValueModel.Id,
        (data, modelValueModel) => new
        {
          Data = data,
          ModelValueModel = modelValueModel
        });

    var typeAssets = dc.Set<TypeData<long, string>>()
      .Where(data => data.Value != null && data.Value.Contains(SearchQuery))
      .Join(
        dc.Set<TypeValueModel>(),
        data => data.TypeValueModelId,
        typeValueModel => typeValueModel.Id,
        (data, typeValueModel) => new
        {
          Data = data,
          TypeValueModel = typeValueModel
        });

    // Model-level and type-level results are combined with LINQ Union in memory, which drops only
    // matches equal as records, so one asset can still appear once per field.
    var matches = (await modelAssets
        .Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.ModelValueModel.Search!.Rank,
          nameof(ModelValueModel),
          nameof(ModelData<long, string>.Value),
          result.ModelValueModel.FormDesign!.Name,
          result.Data.Value!))
        .ToArrayAsync(ct))
      .Union(await typeAssets.Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.TypeValueModel.Search!.Rank,
          nameof(TypeValueModel),
          nameof(ModelData<long, string>.Value),
          result.TypeValueModel.FormDesign!.Name,
          result.Data.Value!))
        .ToArrayAsync(ct))
      .ToArray();

    return await this.BuildAssetAttributeModelsAsync(dc, matches, (asset, searchQuery, match, value) => this.CreateAttributeMatchModel(
      asset,
      match,
      searchQuery,
      match.DataSource,
      value), SearchQuery, ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetLongFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var modelAssets = dc.Set<ModelData<long, long?>>()
      .Where(data => data.Value != null && ((long)data.Value).ToString().Contains(SearchQuery))
      .Join(
        dc.Set<ModelValueModel>(),
        data => data.ModelValueModelId,
        modelValueModel => modelValueModel.Id,
        (data, modelValueModel) => new
        {
          Data = data,
          ModelValueModel = modelValueModel
        });

    var typeAssets = dc.Set<TypeData<long, long?>>()
      .Where(data => data.Value != null && ((long)data.Value).ToString().Contains(SearchQuery))
      .Join(
        dc.Set<TypeValueModel>(),
        data => data.TypeValueModelId,
        typeValueModel => typeValueModel.Id,
        (data, typeValueModel) => new
        {
          Data = data,
          TypeValueModel = typeValueModel
        });

    var matches = (await modelAssets
        .Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.ModelValueModel.Search!.Rank,
          nameof(ModelValueModel),
          nameof(ModelData<long, string>.Value),
          result.ModelValueModel.FormDesign!.Name,
          result.Data.Value!.ToString()))
        .ToArrayAsync(ct))
      .Union(await typeAssets.Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.TypeValueModel.Search!.Rank,
          nameof(TypeValueModel),
          nameof(ModelData<long, string>.Value),
          result.TypeValueModel.FormDesign!.Name,
          result.Data.Value!.ToString()))
        .ToArrayAsync(ct))
      .ToArray();

    return await this.BuildAssetAttributeModelsAsync(dc, matches, (asset, searchQuery, match, value) => this.CreateAttributeMatchModel(
      asset,
      match,
      searchQuery,
      match.DataSource,
      value), SearchQuery, ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetDoubleFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var modelAssets = dc.Set<ModelData<long, double?>>()
      .Where(data => data.Value != null && ((double)data.Value).ToString().Contains(SearchQuery))
      .Join(
        dc.Set<ModelValueModel>(),
        data => data.ModelValueModelId,
        modelValueModel => modelValueModel.Id,
        (data, modelValueModel) => new
        {
          Data = data,
          ModelValueModel = modelValueModel
        });

    var typeAssets = dc.Set<TypeData<long, double?>>()
      .Where(data => data.Value != null && ((double)data.Value).ToString().Contains(SearchQuery))
      .Join(
        dc.Set<TypeValueModel>(),
        data => data.TypeValueModelId,
        typeValueModel => typeValueModel.Id,
        (data, typeValueModel) => new
        {
          Data = data,
          TypeValueModel = typeValueModel
        });

    var matches = (await modelAssets
        .Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.ModelValueModel.Search!.Rank,
          nameof(ModelValueModel),
          nameof(ModelData<long, string>.Value),
          result.ModelValueModel.FormDesign!.Name,
          result.Data.Value!.ToString()))
        .ToArrayAsync(ct))
      .Union(await typeAssets.Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.TypeValueModel.Search!.Rank,
          nameof(TypeValueModel),
          nameof(ModelData<long, string>.Value),
          result.TypeValueModel.FormDesign!.Name,
          result.Data.Value!.ToString()))
        .ToArrayAsync(ct))
      .ToArray();

    return await this.BuildAssetAttributeModelsAsync(dc, matches, (asset, searchQuery, match, value) => this.CreateAttributeMatchModel(
      asset,
      match,
      searchQuery,
      match.DataSource,
      value), SearchQuery, ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetFileFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var modelAssets = dc.Set<FileData<long>>()
      .Where(data => data.FileName != null && data.FileName.Contains(SearchQuery))
      .Join(
        dc.Set<ModelValueModel>(),
        data => data.ModelValueModelId,
        modelValueModel => modelValueModel.Id,
        (data, modelValueModel) => new
        {
          Data = data,
          ModelValueModel = modelValueModel
        });

    var typeAssets = dc.Set<FileData<long>>()
      .Where(data => data.FileName != null && data.FileName.Contains(SearchQuery))
      .Join(
        dc.Set<TypeValueModel>(),
        data => data.TypeValueModelId,
        typeValueModel => typeValueModel.Id,
        (data, typeValueModel) => new
        {
          Data = data,
          TypeValueModel = typeValueModel
        });

    var matches = (await modelAssets
        .Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.ModelValueModel.Search!.Rank,
          nameof(ModelValueModel),
          nameof(FileData<long>.FileName),
          result.ModelValueModel.FormDesign!.Name,
          result.Data.FileName!))
        .ToArrayAsync(ct))
      .Union(await typeAssets.Select(result => new AttributeAssetMatch(
          result.Data.OwnerId,
          result.TypeValueModel.Search!.Rank,
          nameof(TypeValueModel),
          nameof(FileData<long>.FileName),
          result.TypeValueModel.FormDesign!.Name,
          result.Data.FileName!))
        .ToArrayAsync(ct))
      .ToArray();

    return await this.BuildAssetAttributeModelsAsync(dc, matches, (asset, searchQuery, match, value) => this.CreateAttributeMatchModel(
      asset,
      match,
      searchQuery,
      match.DataSource,
      value), SearchQuery, ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
  {
    return await this.BuildAssetModelsAsync(
      dc,
      await dc.Set<UpdateDescriptionModel>()
        .Where(model => SearchExtensions.Defined(model.Search) && model.Search!.Query == SearchQuery)
        .Join(
          dc.Set<UpdateEventModel>(),
          model => model.UpdateEventModelId,
          model => model.Id,
          (updateDescriptionModel, updateEventModel) => new AttributeAssetMatch(
            updateEventModel.TargetId,
            updateDescriptionModel.Search!.Rank,
            nameof(UpdateEventModel),
            nameof(UpdateEventModel.DescriptionOfChange),
            updateEventModel.Event!.Name,
            updateEventModel.DescriptionOfChange))
        .ToArrayAsync(ct),
      (asset, match, searchQuery) => this.CreateAttributeMatchModel(
        asset,
        match,
        searchQuery),
      SearchQuery,
      ct);
  }

  /// <summary>
  /// Adapts a builder whose callback takes the matched value as its own argument to the shared
  /// builder, passing match.Value for it.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> BuildAssetAttributeModelsAsync(
    DbContext dc,
    IReadOnlyCollection<AttributeAssetMatch> matches,
    Func<AssetRecord, string, AttributeAssetMatch, string, AssetSearchListModel> createModel,
    string searchQuery,
    CancellationToken ct)
  {
    ct.ThrowIfCancellationRequested();

    return await this.BuildAssetModelsAsync(
      dc,
      matches,
      (asset, match, query) => createModel.Invoke(asset, query, match, match.Value),
      searchQuery,
      ct);
  }

#else
  // Custom-field values of each kind (column 0 of the kind's full-text table); the attribute name
  // comes from BuildAttributeResultsAsync (GetMatchingAssetsAction.AttributeResults.cs).
  private async Task<ISet<AssetSearchListModel>> ResolveAssetStringFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_AssetAttributeString>())
      .Join(
        dc.Set<AssetAttributeString>().Where(field => field.AssetId != null && field.AttributeId != null),
        fts => fts.RowId,
        field => field.Id,
        (fts, field) => new { fts, field })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new AttributeAssetMatch(
        it.field.AssetId!.Value,
        it.field.AttributeId!.Value,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAttributeResultsAsync(
      dc,
      matches,
      (asset, attributeName, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(searchQuery),
        StringAttributeName = attributeName,
        StringField = match.Match
      },
      SearchQuery,
      ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetLongFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_AssetAttributeLong>())
      .Join(
        dc.Set<AssetAttributeLong>().Where(field => field.AssetId != null && field.AttributeId != null),
        fts => fts.RowId,
        field => field.Id,
        (fts, field) => new { fts, field })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new AttributeAssetMatch(
        it.field.AssetId!.Value,
        it.field.AttributeId!.Value,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAttributeResultsAsync(
      dc,
      matches,
      (asset, attributeName, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(searchQuery),
        LongAttributeName = attributeName,
        LongField = match.Match
      },
      SearchQuery,
      ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetDoubleFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_AssetAttributeDouble>())
      .Join(
        dc.Set<AssetAttributeDouble>().Where(field => field.AssetId != null && field.AttributeId != null),
        fts => fts.RowId,
        field => field.Id,
        (fts, field) => new { fts, field })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new AttributeAssetMatch(
        it.field.AssetId!.Value,
        it.field.AttributeId!.Value,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAttributeResultsAsync(
      dc,
      matches,
      (asset, attributeName, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(searchQuery),
        DoubleAttributeName = attributeName,
        DoubleField = match.Match
      },
      SearchQuery,
      ct);
  }

  private async Task<ISet<AssetSearchListModel>> ResolveAssetFileFieldsAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_EavFile>())
      .Join(
        dc.Set<AssetAttributeFile>().Where(field => field.AssetId != null && field.AttributeId != null),
        fts => fts.RowId,
        field => field.Id,
        (fts, field) => new { fts, field })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new AttributeAssetMatch(
        it.field.AssetId!.Value,
        it.field.AttributeId!.Value,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAttributeResultsAsync(
      dc,
      matches,
      (asset, attributeName, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { attributeName, match.Snippet }.FilterValid(searchQuery),
        FileAttributeName = attributeName,
        FileField = match.Match
      },
      SearchQuery,
      ct);
  }

  /// <summary>
  /// Assets whose update description matches (FTS_EntityUpdate column 0).
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> ResolveAssetsWithMatchingUpdateDescriptionAsync(DbContext dc, CancellationToken ct)
  {
    var matches = await this.MatchingRows(dc.Set<FTS_EntityUpdate>())
      .Join(
        dc.Set<Data.Entities.AssetUpdate>().Where(update => update.AssetId.HasValue),
        fts => fts.RowId,
        update => update.Id,
        (fts, update) => new { fts, update.AssetId })
      .OrderByDescending(it => it.fts.Rank)
      .Take(AppConstants.SqliteInChunkSize)
      .Select(it => new RelatedAssetMatch(
        it.AssetId!.Value,
        it.fts.Rank,
        DataContext.Snippet(it.fts.Match, "0", "<b>", "</b>", "...", HighlightSize),
        DataContext.Snippet(it.fts.Match, "0", string.Empty, string.Empty, string.Empty, SnippetSize)))
      .AsNoTracking()
      .ToListAsync(ct);

    return await this.BuildAssetModelsAsync(
      dc,
      matches,
      (asset, match, searchQuery) => new AssetSearchListModel(asset.Id, asset.Name)
      {
        FieldSnippets = new[] { match.Snippet }.FilterValid(searchQuery),
        UpdateDescription = match.Match
      },
      SearchQuery,
      ct);
  }

#endif

  /// <summary>
  /// Shared by every attribute source: trims matches to the best 100 distinct assets, loads those
  /// assets, and builds one model for each.
  /// </summary>
  private async Task<ISet<AssetSearchListModel>> BuildAssetModelsAsync<TMatch>(
    DbContext dc,
    IReadOnlyCollection<TMatch> matches,
    Func<AssetRecord, TMatch, string, AssetSearchListModel> createModel,
    string searchQuery,
    CancellationToken ct)
    where TMatch : IAssetMatch
  {
    if (matches.Count == 0) return new HashSet<AssetSearchListModel>();

    // Keeps at most 100 matches, one per asset, chosen by rank. That caps each source separately,
    // not the merged total in Execute.
    var topMatches = TakeTopDistinctBy(
      matches,
      it => it.Rank,
      it => it.AssetId,
      100);

    var assets = await this.ResolveAssetsAsync(dc, topMatches.Select(it => it.AssetId), ct);
    // If no matched id resolves to an asset, for example when the target ids point at deleted
    // rows, the result is empty.
    if (assets.Count == 0) return new HashSet<AssetSearchListModel>();

    // Matches whose asset was not loaded become null and are dropped by OfType, so the set can
    // hold fewer models than topMatches.
    return topMatches.Select(match => assets.TryGetValue(match.AssetId, out var asset)
        ? createModel(asset, match, searchQuery)
        : null)
      .OfType<AssetSearchListModel>()
      .ToHashSet();
  }

  /// <summary>
  /// Loads only the id and name, keyed by id, untracked. The keys are unique because Id is the
  /// entity key.
  /// </summary>
  private async Task<Dictionary<long, AssetRecord>> ResolveAssetsAsync(DbContext dc, IEnumerable<long> assetIds, CancellationToken ct)
  {
    return await dc.Set<Asset>()
      .Where(asset => assetIds.Contains(asset.Id))
      .Select(asset => new AssetRecord(
        asset.Id,
        asset.Name
      ))
      .AsNoTracking()
      .ToDictionaryAsync(asset => asset.Id, ct);
  }

  private sealed partial record DirectAssetMatch(
    long AssetId,
    double? Rank,
    string? NameMatch,
    string? TagMatch,
    string? SerialNumMatch,
    string? CostCodeMatch,
    string? JobMatch,
    string? NameSnippet,
    string? TagSnippet,
    string? SerialNumSnippet,
    string? CostCodeSnippet,
    string? JobSnippet) : IAssetMatch;

  private sealed record AssetRecord(long Id, string Name);
}
