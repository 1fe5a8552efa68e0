/*
 * Downloads the server's static metadata and imports it into the local database in two steps that
 * share state through instance fields. FetchData requests the entity lists and the device type
 * attribute state behaviors for the device types it received. When streaming JSON import is on and
 * the client uses a JsonDtoSerializer, it writes these lists to temporary JSON chunk files;
 * otherwise it keeps the HTTP results in memory. ProcessData moves that state into locals, clears
 * the fields and feeds a lazily planned sequence of imports to the database. Planning first tries
 * a targeted import for each chunk, halves chunks whose expanded model count is over the chunk
 * size, and puts rows whose tables can't use targeted id maps into non-targeted fallback imports.
 * Chunk files are deleted when a fetch fails, when processing ends and on Dispose.
 */
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using LordaLin.Imms.Client;
using LordaLin.Imms.Client.Extensions;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.DataLoader;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions.Network {

	/// <summary>
	/// FetchData must succeed before ProcessData, and each fetch can be processed only once. When
	/// an optional contract remover is given, it is initialized before fetching if Contract is
	/// among the requested entities, and it receives the imported contract ids after the import.
	/// </summary>
	public sealed class UpdateStaticDataNetworkAction(
		DataLoadConfiguration configuration,
		ContractEntityRemover? contractEntityRemover = null) : AbstractTwoStepNetworkAction {

		private readonly DataLoadConfiguration configuration = configuration;
		private readonly ContractEntityRemover? contractEntityRemover = contractEntityRemover;

		/// <summary>
		/// Built once and shared by every chunk write. Its naming policy also converts property
		/// names in WriteStaticDataClassCodeValue.
		/// </summary>
		private static readonly JsonSerializerOptions StaticDataChunkJsonOptions = JsonDtoSerializer.CreateDefaultSettings();

		/// <summary>
		/// In-memory static data response, set only on the non-streaming fetch path.
		/// </summary>
		private HttpResult<StaticDataResult>? result;
		/// <summary>
		/// Temporary chunk file paths from the streaming path. A non-null value is what FetchData
		/// uses to tell the streaming case apart when it merges the entities that have no
		/// last-modified filter.
		/// </summary>
		private List<string>? staticDataChunkFiles;
		/// <summary>
		/// Serializer taken from the client during the fetch and used later to read the chunk files
		/// back.
		/// </summary>
		private ImmsDtoSerializer? staticDataChunkSerializer;
		/// <summary>
		/// While streaming, the only entities kept in memory are those that
		/// ShouldKeepStaticDataMetadataEntity accepts. ProcessData passes them to duplicate
		/// removal, to the before-import deletes and to the contract remover. Their rows are
		/// imported only from the chunk files.
		/// </summary>
		private IDictionary<string, IList<IModelId>>? staticDataMetadataEntities;
		/// <summary>
		/// Ids of non-zero DeviceType rows seen while streaming. They are used to request the
		/// behaviors for those device types.
		/// </summary>
		private HashSet<long>? streamedDeviceTypeSyncIds;
		private HttpResult<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>>? deviceTypeAttributeStateBehaviorResult;
		private List<string>? deviceTypeAttributeStateBehaviorChunkFiles;
		private ImmsDtoSerializer? deviceTypeAttributeStateBehaviorChunkSerializer;

		/// <summary>
		/// Result of a targeted build attempt. Import is null only when Overflowed is true, and
		/// ExpandedModelCount then holds the count at which the budget was exceeded.
		/// </summary>
		private sealed record StaticDataTargetedBuildResult(
			TargetedDataModelImport? Import,
			int ExpandedModelCount,
			bool Overflowed) {

			public static StaticDataTargetedBuildResult Overflow(int expandedModelCount) {
				return new(null, expandedModelCount, true);
			}
		};

		/// <summary>
		/// A run of consecutive items that share the same fallback requirement. Items is filled in
		/// through a with-expression once the run ends.
		/// </summary>
		private sealed record StaticDataFallbackIsolationGroup<T>(
			T[] Items,
			bool RequiresNonTargetedFallback,
			string? FallbackReason)
			where T : class, IClassCode {

			/// <summary>
			/// Compares only the flag and the reason and ignores Items. A null group never matches,
			/// so the first item always starts a new run.
			/// </summary>
			public bool HasSameFallbackRequirement(StaticDataFallbackIsolationGroup<T>? other) {
				return other != null
					&& RequiresNonTargetedFallback == other.RequiresNonTargetedFallback
					&& FallbackReason == other.FallbackReason;
			}

		};

		/// <summary>
		/// Counters that planning fills in and that ProcessData logs once after all imports have
		/// run. Every list holds one entry per recorded event, so the summaries show how sizes are
		/// spread.
		/// </summary>
		private sealed class StaticDataImportTelemetry {
			private readonly List<int> probeOverflowSizes = [];
			private readonly List<int> plannedImportSizes = [];
			private readonly List<int> fallbackImportSizes = [];
			private readonly List<int> fallbackTopLevelChunkSizes = [];
			private readonly Dictionary<string, int> fallbackReasonsByTable = [];
			private readonly Dictionary<string, int> fallbackModelsByTable = [];

			public int BuildAttempts { get; private set; }
			public int ProbeBuilds { get; private set; }
			public int ProbeOverflows { get; private set; }
			public int PlannedImports { get; private set; }
			public int ZeroCountImports { get; private set; }
			public int TargetedImports { get; private set; }
			public int FallbackImports { get; private set; }
			public int OtherImports { get; private set; }
			public int ExpandedModelCount { get; private set; }
			public long ProbeOverflowExpandedModelCount { get; private set; }
			public int MaxProbeOverflowExpandedModelCount { get; private set; }
			public TimeSpan PlanningElapsed { get; private set; }
			/// <summary>
			/// For example, sizes [3, 5] are shown as "count=2, min=3, max=5, avg=4". An empty list
			/// is shown as "none".
			/// </summary>
			public string ProbeOverflowSizeSummary => FormatSizeSummary(probeOverflowSizes);
			public string PlannedImportSizeSummary => FormatSizeSummary(plannedImportSizes);
			public string FallbackImportSizeSummary => FormatSizeSummary(fallbackImportSizes);
			public string FallbackTopLevelChunkSizeSummary => FormatSizeSummary(fallbackTopLevelChunkSizes);
			public string FallbackReasonSummary => FormatCounts(fallbackReasonsByTable);
			public string FallbackModelSummary => FormatCounts(fallbackModelsByTable);

			public void RecordBuildAttempt() {
				BuildAttempts++;
			}

			public void RecordProbeBuild() {
				ProbeBuilds++;
			}

			public void RecordProbeOverflow(int expandedModelCount) {
				ProbeOverflows++;
				ProbeOverflowExpandedModelCount += expandedModelCount;
				MaxProbeOverflowExpandedModelCount = Math.Max(MaxProbeOverflowExpandedModelCount, expandedModelCount);
				probeOverflowSizes.Add(expandedModelCount);
			}

			/// <summary>
			/// Each planned import is counted once by its runtime type. The targeted case is tested
			/// first, so an import that matches both patterns counts as targeted. Only plain
			/// DataModelImport sizes go into the fallback size list.
			/// </summary>
			public void RecordPlannedImport(IDataImport import, TimeSpan planningElapsed) {
				ArgumentNullException.ThrowIfNull(import);

				PlannedImports++;
				int expandedModelCount = import.Count;
				ExpandedModelCount += expandedModelCount;
				plannedImportSizes.Add(expandedModelCount);

				if (expandedModelCount == 0) {
					ZeroCountImports++;
				}

				switch (import) {
					case TargetedDataModelImport:
						TargetedImports++;
						break;
					case DataModelImport:
						FallbackImports++;
						fallbackImportSizes.Add(expandedModelCount);
						break;
					default:
						OtherImports++;
						break;
				}

				RecordPlanningElapsed(planningElapsed);
			}

			/// <summary>
			/// A null or whitespace reason is counted under "unknown". Per-table model counts are
			/// added only when the import is a DataModelImport, because only its Models are read
			/// here.
			/// </summary>
			public void RecordFallbackDetails(IDataImport import, string? fallbackReason, int topLevelItemCount) {
				ArgumentNullException.ThrowIfNull(import);

				Increment(fallbackReasonsByTable, string.IsNullOrWhiteSpace(fallbackReason) ? "unknown" : fallbackReason);
				fallbackTopLevelChunkSizes.Add(topLevelItemCount);

				if (import is not DataModelImport dataModelImport) {
					return;
				}

				foreach (IDataModelMap map in dataModelImport.Models) {
					Increment(fallbackModelsByTable, map.Name, map.Count);
				}
			}

			public void RecordPlanningElapsed(TimeSpan planningElapsed) {
				PlanningElapsed += planningElapsed;
			}

			/// <summary>
			/// TryAdd stores the amount for a new key; for an existing key the amount is added to
			/// the stored value.
			/// </summary>
			private static void Increment(Dictionary<string, int> values, string key, int amount = 1) {
				if (!values.TryAdd(key, amount)) {
					values[key] += amount;
				}
			}

			/// <summary>
			/// Keys are sorted ordinally, so {b=1, a=2} is shown as "a=2, b=1".
			/// </summary>
			private static string FormatCounts(Dictionary<string, int> values) {
				return values.Count == 0
					? "none"
					: string.Join(", ", values.OrderBy(it => it.Key, StringComparer.Ordinal).Select(it => $"{it.Key}={it.Value}"));
			}

			private static string FormatSizeSummary(List<int> values) {
				return values.Count == 0
					? "none"
					: $"count={values.Count}, min={values.Min()}, max={values.Max()}, avg={values.Average():0.##}";
			}
		}

		/// <summary>
		/// Entities that are requested on both full and incremental fetches, and that respect the
		/// updatedAfter filter.
		/// </summary>
		private static readonly string[] BaseEntities = [
			MetadataEntities.ActivityCategory,
			MetadataEntities.AssetAttribute,
			MetadataEntities.AssetCategory,
			MetadataEntities.AssetConditionCode,
			MetadataEntities.AssetModel,
			MetadataEntities.AssetState,
			MetadataEntities.AssetStateMachine,
			MetadataEntities.AssetType,
			MetadataEntities.AssetTypeAttribute,
			MetadataEntities.AssetTypeAttributeStateBehavior,
			MetadataEntities.AttributeGroup,
			MetadataEntities.Contract,
			MetadataEntities.DeviceAttribute,
			MetadataEntities.DeviceLinkType,
			MetadataEntities.DeviceState,
			MetadataEntities.DeviceStateDependency,
			MetadataEntities.DeviceStateMachine,
			MetadataEntities.DeviceType,
			MetadataEntities.DeviceTypeAttribute,
			MetadataEntities.DisposalConditionCode,
			MetadataEntities.DrawingCategory,
			MetadataEntities.InstanceSetting,
			MetadataEntities.LocationAttribute,
			MetadataEntities.LocationType,
			MetadataEntities.LocationTypeAttribute,
			MetadataEntities.Organization,
			MetadataEntities.PMRule,
			MetadataEntities.Priority,
			MetadataEntities.ProblemCause,
			MetadataEntities.Resolution,
			MetadataEntities.ServiceBudget,
			MetadataEntities.SRAttribute,
			MetadataEntities.SRCategoryAttribute,
			MetadataEntities.SRCategoryStateFieldBehavior,
			MetadataEntities.SRFormTaskSetTemplate,
			MetadataEntities.SRFormTaskTemplate,
			MetadataEntities.SRState,
			MetadataEntities.SRStateMachine,
			MetadataEntities.SupplyConditionCode,
			MetadataEntities.Symptom,
			MetadataEntities.TaskStatusReason,
			MetadataEntities.WorkFormSection,
			MetadataEntities.WTFormTaskSetTemplate,
			MetadataEntities.WTFormTaskTemplate,
			MetadataEntities.WTState,
			MetadataEntities.WTStateMachine,
		];

		/// <summary>
		/// Entities that are fetched without an updatedAfter filter. A full fetch includes them in
		/// the main request. An incremental fetch requests them in full in a second call and merges
		/// them in.
		/// </summary>
		private static readonly string[] NoLastModifiedEntities = [
			MetadataEntities.SRCategory,
			MetadataEntities.SRCategoryDeviceType,
			MetadataEntities.SRCategorySymptom,
			MetadataEntities.WorkForm,
		];

		/// <summary>
		/// The full-fetch list, made of BaseEntities followed by NoLastModifiedEntities.
		/// </summary>
		private static readonly string[] AllEntities = [..BaseEntities, ..NoLastModifiedEntities];

		/// <summary>
		/// Limits the server requests to these contracts. Null is passed through unchanged.
		/// </summary>
		public ISet<long>? ContractSyncIds { get; init; }
		/// <summary>
		/// Used only when fast static data sync is enabled; otherwise FetchData does a full fetch.
		/// </summary>
		public long? UpdatedAfter { get; init; }

		public override async Task FetchData(ImmsClient client, CancellationToken ct = default) {
			ArgumentNullException.ThrowIfNull(client);
			ct.ThrowIfCancellationRequested();

			try {
				Stopwatch stepWatch = Stopwatch.StartNew();
				Logger.LogInformation("Loading static data ...");

				// A null value here selects the full fetch, with all entities and no filter.
				long? updatedAfter = BranchBehaviors.IsFastStaticDataSyncEnabled ? UpdatedAfter : null;

				HashSet<string> entities = updatedAfter.HasValue
					? new HashSet<string>(BaseEntities)
					: new HashSet<string>(AllEntities);

				// The remover is initialized before the network calls, and only when contracts
				// will actually be fetched.
				if (entities.Contains(MetadataEntities.Contract) && contractEntityRemover != null) {
					await contractEntityRemover.Initialize(ct);
				}

				// Device task templates are fetched for every loader type except ByAssignment.
				if (configuration.DataLoaderType != DataLoaderType.ByAssignment) {
					entities.Add(MetadataEntities.DeviceTaskTemplate);
				}

				// Uses 10000 as the default when the configured size can't be resolved. The same
				// resolution is repeated in ProcessData, so both steps agree on the chunk size.
				int chunkSize = StreamingImportHelper.ResolveChunkSize(
					BranchBehaviors.ImportChunkSize,
					10000,
					nameof(UpdateStaticDataNetworkAction));

				// The metadata and device type id collections are filled as locals and are
				// assigned to the fields only after the streaming fetch returns.
				if (ShouldStreamStaticData(client)) {
					Dictionary<string, IList<IModelId>> localMetadataEntities = [];
					HashSet<long> localDeviceTypeSyncIds = [];
					staticDataChunkSerializer = client.DtoSerializer;
					staticDataChunkFiles = await FetchStaticDataStreamingChunkFilesAsync(
						client,
						entities.ToArray(),
						ContractSyncIds,
						updatedAfter,
						chunkSize,
						localMetadataEntities,
						localDeviceTypeSyncIds,
						ct);
					staticDataMetadataEntities = localMetadataEntities;
					streamedDeviceTypeSyncIds = localDeviceTypeSyncIds;
				} else {
					result = await client.StaticData.AllEntities(entities.ToArray(), ContractSyncIds, updatedAfter, ct);
				}

				// With an in-memory result, the ids come from its DeviceType list.
				// GetDeviceTypeSyncIds returns an empty set when that list is missing or empty.
				// Dependencies are skipped because only the behaviors themselves are imported
				// here.
				DeviceTypeAttributeStateBehaviorGetData deviceTypeAttributeStateBehaviorGetData = new() {
					DeviceTypeIds = streamedDeviceTypeSyncIds ?? GetDeviceTypeSyncIds(result),
					SkipDependencies = true,
				};

				if (ShouldStreamDeviceTypeAttributeStateBehavior(client)) {
					deviceTypeAttributeStateBehaviorChunkSerializer = client.DtoSerializer;
					deviceTypeAttributeStateBehaviorChunkFiles = await FetchDeviceTypeAttributeStateBehaviorStreamingChunkFilesAsync(
						client,
						deviceTypeAttributeStateBehaviorGetData,
						chunkSize,
						ct);
				} else {
					deviceTypeAttributeStateBehaviorResult = await client.DeviceTypeAttributeStateBehavior.Entities(deviceTypeAttributeStateBehaviorGetData, ct);
				}

				// On an incremental fetch, the entities without a last-modified field are
				// requested again with no filter, because updatedAfter can't select them.
				if (updatedAfter.HasValue) {
					HttpResult<StaticDataResult>? nonLastModifiedResult = await client.StaticData.AllEntities(
						NoLastModifiedEntities,
						ContractSyncIds,
						updatedAfter: null,
						ct);

					if (nonLastModifiedResult?.Content?.Entities is { } nonLastModifiedEntities
						&& nonLastModifiedEntities.Count > 0) {
						// The streaming path captures metadata and device type ids from these rows
						// and adds them as extra chunk files after the streamed ones. The
						// in-memory path replaces each entity's list in the existing result
						// dictionary.
						if (staticDataChunkFiles != null) {
							CaptureStaticDataMetadataEntities(
								staticDataMetadataEntities!,
								nonLastModifiedEntities,
								streamedDeviceTypeSyncIds!);
							List<string> fetchChunkFiles = await this.CreateImportItemChunkFilesAsync<IModelId>(
								EnumerateImportItems(nonLastModifiedEntities),
								chunkSize,
								ct);
							staticDataChunkFiles.AddRange(fetchChunkFiles);
						} else {
							IDictionary<string, IList<IModelId>> resultEntities = result!.Content!.Entities;

							foreach ((string entityName, IList<IModelId> list) in nonLastModifiedEntities) {
								resultEntities[entityName] = list;
							}
						}
					}

					// Disposed whether or not it returned any entities.
					nonLastModifiedResult?.Dispose();
				}

				Logger.LogInformation("Static data loaded. Elapsed: {Elapsed}", stepWatch.Elapsed);
			} catch {
				result?.Dispose();
				result = null;
				DeleteImportChunkFiles(staticDataChunkFiles);
				staticDataChunkFiles = null;
				staticDataChunkSerializer = null;
				staticDataMetadataEntities = null;
				streamedDeviceTypeSyncIds = null;
				deviceTypeAttributeStateBehaviorResult?.Dispose();
				deviceTypeAttributeStateBehaviorResult = null;
				DeleteImportChunkFiles(deviceTypeAttributeStateBehaviorChunkFiles);
				deviceTypeAttributeStateBehaviorChunkFiles = null;
				deviceTypeAttributeStateBehaviorChunkSerializer = null;
				throw;
			}
		}

		/// <summary>
		/// Consumes what FetchData stored and runs the whole import. Duplicate removal comes first
		/// for contract loading types. The imports are then planned lazily and run, and the fetched
		/// contract ids are handed to the contract remover last.
		/// </summary>
		public override async Task ProcessData(DataContext dc, CancellationToken ct = default) {
			ArgumentNullException.ThrowIfNull(dc);

			if (result is null && staticDataChunkFiles is null) {
				throw new InvalidOperationException(nameof(result));
			}

			// The fields are moved into locals and cleared before any work starts, so the finally
			// block alone owns their cleanup and a second call throws. The in-memory behavior
			// result stays in its field and is released by Dispose.
			HttpResult<StaticDataResult>? localResult = result;
			List<string>? localStaticDataChunkFiles = staticDataChunkFiles;
			ImmsDtoSerializer? localStaticDataChunkSerializer = staticDataChunkSerializer;
			result = null;
			staticDataChunkFiles = null;
			staticDataChunkSerializer = null;
			List<string>? localDeviceTypeAttributeStateBehaviorChunkFiles = deviceTypeAttributeStateBehaviorChunkFiles;
			ImmsDtoSerializer? localDeviceTypeAttributeStateBehaviorChunkSerializer = deviceTypeAttributeStateBehaviorChunkSerializer;
			deviceTypeAttributeStateBehaviorChunkFiles = null;
			deviceTypeAttributeStateBehaviorChunkSerializer = null;

			try {
				ct.ThrowIfCancellationRequested();

				// The token is checked once at the start, and all database work after that uses
				// CancellationToken.None, so a started import always runs to the end.
				CancellationToken emptyCancellationToken = CancellationToken.None;

				// Prefers the full in-memory entities, then the streamed metadata subset, and
				// falls back to an empty dictionary.
				IDictionary<string, IList<IModelId>> entities =
					localResult?.Content?.Entities
					?? staticDataMetadataEntities
					?? new Dictionary<string, IList<IModelId>>();
				staticDataMetadataEntities = null;
				streamedDeviceTypeSyncIds = null;

				if (configuration.DataLoaderType.IsContractLoadingType()) {
					Stopwatch duplicateRemovalWatch = Stopwatch.StartNew();
					DuplicateObjectsRemover duplicateObjectsRemover = new();
					await duplicateObjectsRemover.ProcessAsync(dc, entities, emptyCancellationToken);
					if (Logger.IsEnabled(LogLevel.Information)) {
						Logger.LogInformation("Static data duplicate removal completed. Elapsed: {Elapsed}", duplicateRemovalWatch.Elapsed);
					}
				}

				Logger.LogInformation("Building data import ...");
				Stopwatch stepWatch = Stopwatch.StartNew();

				int chunkSize = StreamingImportHelper.ResolveChunkSize(
					BranchBehaviors.ImportChunkSize,
					10000,
					nameof(UpdateStaticDataNetworkAction));

				// Chunk files count as items even when the in-memory dictionary holds only the
				// metadata subset.
				bool hasMainImportItems = ContainsImportItems(entities) || localStaticDataChunkFiles?.Count > 0;

				bool hasBehaviorItems = deviceTypeAttributeStateBehaviorResult?.Content?.Data?.Count > 0
					|| localDeviceTypeAttributeStateBehaviorChunkFiles?.Count > 0;

				bool isContractLoadingType = configuration.DataLoaderType.IsContractLoadingType();

				bool hasImportItems = hasMainImportItems || hasBehaviorItems;

				// A contract loading run with nothing to import still removes the SR category
				// device types.
				if (isContractLoadingType && !hasImportItems) {
					await dc.RemoveSrCategoryDeviceTypesAsync(emptyCancellationToken);
				}

				// Only a contract loading run with items uses a single transaction. Its
				// before-import hook runs the table deletes inside that same transaction, ahead of
				// the first import.
				bool runInSingleTransaction = isContractLoadingType && hasImportItems;
				StaticDataImportTelemetry importTelemetry = new();

				// Nothing is planned here. Imports are built one by one while they are being
				// consumed, so planning and execution take turns inside the run below.
				IAsyncEnumerable<IDataImport> staticDataImports = TrackStaticDataImportPlanningAsync(
					EnumerateStaticDataImportsAsync(
						dc,
						entities,
						localStaticDataChunkFiles,
						localStaticDataChunkSerializer,
						deviceTypeAttributeStateBehaviorResult?.Content?.Data,
						localDeviceTypeAttributeStateBehaviorChunkFiles,
						localDeviceTypeAttributeStateBehaviorChunkSerializer,
						runInSingleTransaction
							? (_, _) => DoBeforeImportProcessingAsync(dc, entities, emptyCancellationToken)
							: null,
						importTelemetry,
						chunkSize,
						emptyCancellationToken),
					importTelemetry,
					emptyCancellationToken);

				Stopwatch importRunWatch = Stopwatch.StartNew();

				int importedCount = runInSingleTransaction
					? await DataImport.RunDataModelImportsInSingleTransactionAsync(dc, staticDataImports, emptyCancellationToken)
					: await RunStaticDataImportsAsync(dc, staticDataImports, emptyCancellationToken);

				importRunWatch.Stop();

				if (Logger.IsEnabled(LogLevel.Information)) {
					// Planning time is measured inside the run, so it is subtracted out. For
					// example, a 10 s run with 3 s of planning gives 7 s of execution. The result
					// is clamped to zero if timer rounding makes planning longer.
					TimeSpan actualImportRunElapsed = importRunWatch.Elapsed >= importTelemetry.PlanningElapsed
						? importRunWatch.Elapsed - importTelemetry.PlanningElapsed
						: TimeSpan.Zero;

					Logger.LogInformation("Static data import completed. Imported: {Imported}. Total elapsed: {Elapsed}. Planning elapsed: {PlanningElapsed}. Execution elapsed: {ExecutionElapsed}. Build attempts: {BuildAttempts}. Planned imports: {PlannedImports}. Zero-count imports: {ZeroCountImports}. Targeted imports: {TargetedImports}. Fallback imports: {FallbackImports}. Other imports: {OtherImports}. Expanded model count: {ExpandedModelCount}. Probe builds: {ProbeBuilds}. Probe overflows: {ProbeOverflows}. Probe overflow threshold model count: {ProbeOverflowThresholdModelCount}. Max probe overflow threshold count: {MaxProbeOverflowThresholdModelCount}. Probe overflow threshold sizes: {ProbeOverflowThresholdSizes}. Planned import sizes: {PlannedImportSizes}. Fallback import sizes: {FallbackImportSizes}. Fallback top-level chunk sizes: {FallbackTopLevelChunkSizes}. Fallback reasons: {FallbackReasons}. Fallback models: {FallbackModels}.",
						importedCount, stepWatch.Elapsed, importTelemetry.PlanningElapsed, actualImportRunElapsed, importTelemetry.BuildAttempts, importTelemetry.PlannedImports, importTelemetry.ZeroCountImports, importTelemetry.TargetedImports, importTelemetry.FallbackImports, importTelemetry.OtherImports, importTelemetry.ExpandedModelCount, importTelemetry.ProbeBuilds, importTelemetry.ProbeOverflows, importTelemetry.ProbeOverflowExpandedModelCount, importTelemetry.MaxProbeOverflowExpandedModelCount, importTelemetry.ProbeOverflowSizeSummary, importTelemetry.PlannedImportSizeSummary, importTelemetry.FallbackImportSizeSummary, importTelemetry.FallbackTopLevelChunkSizeSummary, importTelemetry.FallbackReasonSummary, importTelemetry.FallbackModelSummary);
				}


				// Runs after the import, and only when contracts were fetched, so the remover sees
				// the final contract id list.
				if (contractEntityRemover != null
					&& entities.TryGetValue(MetadataEntities.Contract, out IList<IModelId>? contractList)
					&& contractList.Count != 0) {
					await contractEntityRemover.ProcessContractIdsAsync(contractList.GetIds(), configuration.Progress, emptyCancellationToken);
				}
			} finally {
				localResult?.Dispose();
				DeleteImportChunkFiles(localStaticDataChunkFiles);
				DeleteImportChunkFiles(localDeviceTypeAttributeStateBehaviorChunkFiles);
			}
		}


		/// <summary>
		/// Releases whatever an unconsumed fetch left behind, including the in-memory behavior
		/// result that ProcessData doesn't take over.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (!disposing) {
				return;
			}

			result?.Dispose();
			DeleteImportChunkFiles(staticDataChunkFiles);
			staticDataChunkFiles = null;
			staticDataChunkSerializer = null;
			staticDataMetadataEntities = null;
			streamedDeviceTypeSyncIds = null;
			deviceTypeAttributeStateBehaviorResult?.Dispose();
			DeleteImportChunkFiles(deviceTypeAttributeStateBehaviorChunkFiles);
			deviceTypeAttributeStateBehaviorChunkFiles = null;
			deviceTypeAttributeStateBehaviorChunkSerializer = null;
		}

		/// <summary>
		/// Writes each streamed chunk to its own file. If streaming fails in a way that allows
		/// fallback, the partial files are deleted, the full list is fetched without streaming, and
		/// it is re-chunked into files. The finally block deletes files only when neither path
		/// finished.
		/// </summary>
		private async Task<List<string>> FetchDeviceTypeAttributeStateBehaviorStreamingChunkFilesAsync(
			ImmsClient client,
			DeviceTypeAttributeStateBehaviorGetData getData,
			int chunkSize,
			CancellationToken ct) {
			List<string> chunkFiles = [];
			bool completed = false;

			try {
				await StreamingImportHelper.FetchDataChunksStreamingAsync<DeviceTypeAttributeStateBehavior_DTO>(
					client,
					() => client.DeviceTypeAttributeStateBehavior.NewEntitiesRequest(getData),
					chunkSize,
					async chunk => chunkFiles.Add(await WriteImportItemChunkFileAsync(chunk, ct)),
					ct);
				completed = true;
				return chunkFiles;
			} catch (Exception e) when (StreamingImportHelper.ShouldFallbackToNonStreaming(e, ct)) {
				DeleteImportChunkFiles(chunkFiles);
				chunkFiles.Clear();

				using HttpResult<MobileListResult<DeviceTypeAttributeStateBehavior_DTO>> fallbackResult =
					await client.DeviceTypeAttributeStateBehavior.Entities(getData, ct);

				List<string> fallbackChunkFiles = await this.CreateImportItemChunkFilesAsync(
					fallbackResult.Content?.Data,
					chunkSize,
					ct);

				completed = true;
				return fallbackChunkFiles;
			} finally {
				if (!completed) {
					DeleteImportChunkFiles(chunkFiles);
				}
			}
		}

		/// <summary>
		/// Each streamed item is first captured for metadata and device type ids, then added to the
		/// current chunk. A full chunk is written out before the next item is added, unless both
		/// items are LocationType rows.
		/// </summary>
		private async Task<List<string>> FetchStaticDataStreamingChunkFilesAsync(
			ImmsClient client,
			string[] entities,
			ISet<long>? contractSyncIds,
			long? updatedAfter,
			int chunkSize,
			Dictionary<string, IList<IModelId>> metadataEntities,
			HashSet<long> deviceTypeSyncIds,
			CancellationToken ct) {
			List<string> chunkFiles = [];
			List<IModelId> currentChunk = new(chunkSize);
			bool completed = false;

			try {
				await StreamingImportHelper.FetchStaticDataEntitiesStreamingAsync(
					client,
					() => client.StaticData.NewAllEntitiesRequest(entities, contractSyncIds, updatedAfter),
					async (entityName, item) => {
						CaptureStaticDataMetadataItem(
							metadataEntities,
							entityName,
							item,
							deviceTypeSyncIds);

						if (ShouldStartNewImportChunk(currentChunk, item, chunkSize)) {
							await WriteAndResetCurrentChunkAsync();
						}

						currentChunk.Add(item);
					},
					ct);

				// Writes the last partial chunk; an empty stream produces no files.
				await WriteAndResetCurrentChunkAsync();

				completed = true;
				return chunkFiles;
			} finally {
				if (!completed) {
					DeleteImportChunkFiles(chunkFiles);
				}
			}

			// A chunk is copied to an array before the list is cleared and reused for the next
			// chunk.
			async Task WriteAndResetCurrentChunkAsync() {
				if (currentChunk.Count == 0) {
					return;
				}

				chunkFiles.Add(await WriteImportItemChunkFileAsync(currentChunk.ToArray(), ct));
				currentChunk.Clear();
			}
		}

		/// <summary>
		/// Applies CaptureStaticDataMetadataItem to every item. A null dictionary is ignored and
		/// null lists are skipped.
		/// </summary>
		private static void CaptureStaticDataMetadataEntities(
			IDictionary<string, IList<IModelId>> metadataEntities,
			IDictionary<string, IList<IModelId>>? entities,
			HashSet<long> deviceTypeSyncIds) {
			if (entities == null) {
				return;
			}

			foreach ((string entityName, IList<IModelId>? items) in entities) {
				if (items == null) {
					continue;
				}

				foreach (IModelId item in items) {
					CaptureStaticDataMetadataItem(
						metadataEntities,
						entityName,
						item,
						deviceTypeSyncIds);
				}
			}
		}

		/// <summary>
		/// Null items are ignored. DeviceType ids of zero aren't recorded. Rows of other entities
		/// are never stored in memory.
		/// </summary>
		private static void CaptureStaticDataMetadataItem(
			IDictionary<string, IList<IModelId>> metadataEntities,
			string entityName,
			IModelId? item,
			HashSet<long> deviceTypeSyncIds) {
			if (item == null) {
				return;
			}

			if (entityName == MetadataEntities.DeviceType && item.Id != 0L) {
				deviceTypeSyncIds.Add(item.Id);
			}

			if (!ShouldKeepStaticDataMetadataEntity(entityName)) {
				return;
			}

			if (!metadataEntities.TryGetValue(entityName, out IList<IModelId>? list)) {
				list = [];
				metadataEntities[entityName] = list;
			}

			list.Add(item);
		}

		/// <summary>
		/// The entity names that ProcessData still needs in memory while streaming.
		/// </summary>
		private static bool ShouldKeepStaticDataMetadataEntity(string entityName) {
			return entityName == MetadataEntities.Contract
				|| entityName == MetadataEntities.SRCategory
				|| entityName == MetadataEntities.SRState
				|| entityName == MetadataEntities.WTState
				|| entityName == MetadataEntities.DeviceState
				|| entityName == MetadataEntities.AssetState;
		}

		private static bool ShouldStreamDeviceTypeAttributeStateBehavior(ImmsClient client) {
			return BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer;
		}

		private static bool ShouldStreamStaticData(ImmsClient client) {
			return BranchBehaviors.IsUsingStreamingJsonImport && client.DtoSerializer is JsonDtoSerializer;
		}

		/// <summary>
		/// Empties these tables before the first import in the transaction, so the rows being
		/// imported fully replace them. SR category symptoms are removed with reference to the
		/// fetched entities.
		/// </summary>
		private static async Task DoBeforeImportProcessingAsync(DataContext dc, IDictionary<string, IList<IModelId>> entities, CancellationToken ct) {
			await dc.RemoveSrCategoryDeviceTypesAsync(ct);
			await dc.RemoveSrCategorySymptomsAsync(entities, ct);
			await dc.Set<AssetTypeAttribute>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<AssetTypeAttributeStateBehavior>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<DeviceTypeAttribute>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<DeviceTypeAttributeStateBehavior>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<LocationTypeAttribute>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<SRCategoryAttribute>().ExecuteDeleteWithBackoffAsync(ct);
			await dc.Set<SRCategoryStateFieldBehavior>().ExecuteDeleteWithBackoffAsync(ct);
		}

		/// <summary>
		/// Returns an empty set when the result, its DeviceType list or that list's items are
		/// missing.
		/// </summary>
		private static HashSet<long> GetDeviceTypeSyncIds(HttpResult<StaticDataResult>? result) {
			if (result?.Content?.Entities is not { } entities
				|| !entities.TryGetValue(MetadataEntities.DeviceType, out IList<IModelId>? list)
				|| list is null
				|| list.Count == 0) {
				return [];
			}

			return list.GetIdsSet();
		}

		/// <summary>
		/// Chunks may grow past chunkSize across a run of LocationType rows. For example, with
		/// chunkSize 2, [A, L1, L2, L3, B] becomes [A, L1, L2, L3] and [B].
		/// </summary>
		private static IEnumerable<IModelId[]> EnumerateImportItemChunks(IEnumerable<IModelId> items, int chunkSize) {
			List<IModelId> currentChunk = new(chunkSize);

			foreach (IModelId item in items) {
				if (ShouldStartNewImportChunk(currentChunk, item, chunkSize)) {
					yield return currentChunk.ToArray();
					currentChunk.Clear();
				}

				currentChunk.Add(item);
			}

			if (currentChunk.Count != 0) {
				yield return currentChunk.ToArray();
			}
		}

		/// <summary>
		/// A split is never placed between two adjacent LocationType rows, so a LocationType run
		/// always lands in one chunk.
		/// </summary>
		private static bool ShouldStartNewImportChunk(List<IModelId> currentChunk, IModelId next, int chunkSize) {
			return currentChunk.Count >= chunkSize && !(next is LocationType_DTO && currentChunk[^1] is LocationType_DTO);
		}

		/// <summary>
		/// Flattens all lists in dictionary order and skips null lists. A null dictionary yields
		/// nothing.
		/// </summary>
		private static IEnumerable<IModelId> EnumerateImportItems(IDictionary<string, IList<IModelId>>? entities) {
			if (entities is null) {
				yield break;
			}

			foreach (IList<IModelId>? list in entities.Values) {
				if (list is null) {
					continue;
				}

				foreach (IModelId item in list) {
					yield return item;
				}
			}
		}

		private static bool ContainsImportItems(IDictionary<string, IList<IModelId>> entities) {
			foreach (IList<IModelId>? list in entities.Values) {
				if (list is not null && list.Count > 0) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs each import on its own, in order, and adds up their imported counts.
		/// </summary>
		private async Task<int> RunStaticDataImportsAsync(
			DataContext dc,
			IAsyncEnumerable<IDataImport> imports,
			CancellationToken ct) {
			int imported = 0;

			await foreach (IDataImport import in imports.WithCancellation(ct)) {
				imported += await import.RunImport(dc, ct);
			}

			return imported;
		}

		/// <summary>
		/// The stopwatch runs only while the source produces the next import and is stopped while
		/// the consumer runs it. The gap after the last import is also added to the planning time.
		/// </summary>
		private static async IAsyncEnumerable<IDataImport> TrackStaticDataImportPlanningAsync(
			IAsyncEnumerable<IDataImport> imports,
			StaticDataImportTelemetry telemetry,
			[EnumeratorCancellation] CancellationToken ct) {
			ArgumentNullException.ThrowIfNull(imports);
			ArgumentNullException.ThrowIfNull(telemetry);

			Stopwatch planningWatch = Stopwatch.StartNew();

			await foreach (IDataImport import in imports.WithCancellation(ct)) {
				planningWatch.Stop();
				telemetry.RecordPlannedImport(import, planningWatch.Elapsed);
				yield return import;
				planningWatch.Restart();
			}

			planningWatch.Stop();
			telemetry.RecordPlanningElapsed(planningWatch.Elapsed);
		}

		/// <summary>
		/// Main static data comes first, from chunk files or from in-memory chunks, followed by the
		/// behaviors. The before-import hook goes only to the first import yielded and is cleared
		/// after that.
		/// </summary>
		private async IAsyncEnumerable<IDataImport> EnumerateStaticDataImportsAsync(
			DataContext dc,
			IDictionary<string, IList<IModelId>> entities,
			IEnumerable<string>? mainStaticDataChunkFiles,
			ImmsDtoSerializer? mainStaticDataChunkSerializer,
			IEnumerable<DeviceTypeAttributeStateBehavior_DTO>? deviceTypeAttributeStateBehaviors,
			IEnumerable<string>? deviceTypeBehaviorChunkFiles,
			ImmsDtoSerializer? deviceTypeBehaviorChunkSerializer,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry telemetry,
			int maxExpandedModelCount,
			[EnumeratorCancellation] CancellationToken ct) {
			Func<DataContext, CancellationToken, Task>? pendingBeforeImport = beforeImport;

			if (mainStaticDataChunkFiles != null) {
				// Chunk files can only be read back with the serializer captured when they were
				// written.
				ArgumentNullException.ThrowIfNull(mainStaticDataChunkSerializer);

				foreach (string chunkFile in mainStaticDataChunkFiles) {
					IModelId[] chunk = await ReadImportItemChunkFileAsync<IModelId>(mainStaticDataChunkSerializer, chunkFile, ct);

					foreach (IDataImport import in BuildStaticDataImports(dc, chunk, pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
						yield return import;
						pendingBeforeImport = null;
					}
				}
			} else {
				// In-memory items are chunked by the same limit that caps the expanded model count
				// per import.
				foreach (IModelId[] chunk in EnumerateImportItemChunks(EnumerateImportItems(entities), maxExpandedModelCount)) {
					foreach (IDataImport import in BuildStaticDataImports(dc, chunk, pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
						yield return import;
						pendingBeforeImport = null;
					}
				}
			}

			// In-memory behaviors take precedence; chunk files are used only when no in-memory
			// list exists.
			if (deviceTypeAttributeStateBehaviors != null) {
				foreach (IDataImport import in BuildStaticDataImports(dc, deviceTypeAttributeStateBehaviors, pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
					yield return import;
					pendingBeforeImport = null;
				}
			} else if (deviceTypeBehaviorChunkFiles != null) {
				foreach (string chunkFile in deviceTypeBehaviorChunkFiles) {
					DeviceTypeAttributeStateBehavior_DTO[] chunk = await ReadImportItemChunkFileAsync<DeviceTypeAttributeStateBehavior_DTO>(deviceTypeBehaviorChunkSerializer!, chunkFile, ct);

					foreach (IDataImport import in BuildStaticDataImports(dc, chunk, pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
						yield return import;
						pendingBeforeImport = null;
					}
				}
			}
		}

		/// <summary>
		/// Materializes the items once and yields nothing for an empty input, so no import is ever
		/// planned for zero rows.
		/// </summary>
		private IEnumerable<IDataImport> BuildStaticDataImports<T>(
			DataContext dc,
			IEnumerable<T> items,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			int maxExpandedModelCount,
			CancellationToken ct)
			where T : class, IClassCode {
			T[] itemArray = items as T[] ?? items.ToArray();

			if (itemArray.Length == 0) {
				yield break;
			}

			foreach (IDataImport import in BuildStaticDataImportChunkFirst(dc, itemArray, beforeImport, telemetry, maxExpandedModelCount, ct)) {
				yield return import;
			}
		}

		/// <summary>
		/// Plans imports for one chunk and keeps each within the budget where possible. An
		/// overflowing probe is split in half. A chunk with rows that can't be targeted is divided
		/// into fallback groups. A chunk that fits and can be targeted goes out as a single import.
		/// A single row that is too large runs anyway.
		/// </summary>
		private IEnumerable<IDataImport> BuildStaticDataImportChunkFirst<T>(
			DataContext dc,
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			int maxExpandedModelCount,
			CancellationToken ct)
			where T : class, IClassCode {
			if (itemArray.Length == 0) {
				yield break;
			}

			// Several items get a budgeted probe that stops as soon as the limit is passed. A
			// single item can't be split, so it is built in full.
			StaticDataTargetedBuildResult buildResult = itemArray.Length > 1
				? BuildBudgetedTargetedStaticDataImport(itemArray, beforeImport, telemetry, maxExpandedModelCount, ct)
				: BuildCompletedTargetedStaticDataImport(dc, itemArray, beforeImport, telemetry, ct);

			if (buildResult.Overflowed) {
				foreach (IDataImport import in SplitStaticDataImportChunk(dc, itemArray, beforeImport, telemetry, maxExpandedModelCount, buildResult.ExpandedModelCount, true, ct)) {
					yield return import;
				}

				yield break;
			}

			TargetedDataModelImport targetedImport = buildResult.Import!;
			int expandedModelCount = targetedImport.Count;
			// Checked after the size test passes, because any table that can't be targeted forces
			// isolation.
			bool requiresFallback = TryGetNonTargetedFallbackReason(targetedImport, out string? fallbackReason);

			if (expandedModelCount <= maxExpandedModelCount && !requiresFallback) {
				yield return targetedImport;
			} else if (requiresFallback) {
				if (Logger.IsEnabled(LogLevel.Debug)) {
					Logger.LogDebug("Splitting static-data import chunk by fallback requirement because fallback reason {FallbackReason} must be isolated from targetable rows.", fallbackReason);
				}

				Func<DataContext, CancellationToken, Task>? pendingBeforeImport = beforeImport;

				foreach (StaticDataFallbackIsolationGroup<T> group in CreateFallbackIsolationGroups(dc, itemArray, ct)) {
					// A fallback group, or a group that covers the whole array, becomes a
					// non-targeted import. The second case stops the recursion from receiving the
					// same array again. Other groups are planned again on their own.
					if (group.RequiresNonTargetedFallback || group.Items.Length == itemArray.Length) {
						yield return BuildStaticDataImportFallbackChunk(dc, group.Items, pendingBeforeImport, telemetry, group.FallbackReason ?? fallbackReason, ct);
						pendingBeforeImport = null;
					} else {
						foreach (IDataImport import in BuildStaticDataImportChunkFirst(dc, group.Items, pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
							yield return import;
							pendingBeforeImport = null;
						}
					}
				}
			} else if (expandedModelCount > maxExpandedModelCount && itemArray.Length > 1) {
				foreach (IDataImport import in SplitStaticDataImportChunk(dc, itemArray, beforeImport, telemetry, maxExpandedModelCount, expandedModelCount, false, ct)) {
					yield return import;
				}
			} else {
				Logger.LogWarning("Running single-row targeted static-data import because expanded model count {Count} exceeds configured chunk size {ChunkSize}.", expandedModelCount, maxExpandedModelCount);
				yield return targetedImport;
			}
		}

		/// <summary>
		/// Logs why the split happened, then plans both halves recursively. The hook goes to the
		/// first import produced from the left half, or to the right half if the left half produced
		/// none.
		/// </summary>
		private IEnumerable<IDataImport> SplitStaticDataImportChunk<T>(
			DataContext dc,
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			int maxExpandedModelCount,
			int expandedModelCount,
			bool isBudgetedProbeOverflow,
			CancellationToken ct)
			where T : class, IClassCode {
			if (isBudgetedProbeOverflow) {
				Logger.LogWarning("Recursively splitting static-data import chunk because budgeted probe expanded model count {Count} exceeds configured chunk size {ChunkSize}.", expandedModelCount, maxExpandedModelCount);
			} else {
				Logger.LogWarning("Recursively splitting static-data import chunk because expanded model count {Count} exceeds configured chunk size {ChunkSize}.", expandedModelCount, maxExpandedModelCount);
			}

			// A null value means the chunk is entirely LocationType rows that contain allowed
			// parents, which can't be divided.
			int? splitIndex = GetStaticDataSplitIndex(itemArray);

			if (!splitIndex.HasValue) {
				Logger.LogWarning("Running {Count} LocationType rows as one static-data fallback import because splitting them could orphan reference-only allowed-parent stubs.", itemArray.Length);
				yield return BuildStaticDataImportFallbackChunk(dc, itemArray, beforeImport, telemetry, "LocationTypeParent", ct);
				yield break;
			}

			Func<DataContext, CancellationToken, Task>? pendingBeforeImport = beforeImport;

			foreach (IDataImport import in BuildStaticDataImportChunkFirst(dc, itemArray[..splitIndex.Value], pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
				yield return import;
				pendingBeforeImport = null;
			}

			foreach (IDataImport import in BuildStaticDataImportChunkFirst(dc, itemArray[splitIndex.Value..], pendingBeforeImport, telemetry, maxExpandedModelCount, ct)) {
				yield return import;
			}
		}

		/// <summary>
		/// Expects at least two items, so middle - 1 is a valid index. Returns the middle, unless
		/// some LocationType has allowed parents and the middle falls inside a LocationType run. In
		/// that case it moves to the nearer edge of the run. For example, [X, L, L, L, L, Y] gives
		/// middle 3, start 1 and end 5. Both edges are 2 away and start wins the tie, so the split
		/// is [X] | [L, L, L, L, Y].
		/// </summary>
		private static int? GetStaticDataSplitIndex<T>(T[] itemArray) where T : class, IClassCode {
			int middle = itemArray.Length / 2;

			if (!itemArray.Any(it => it is LocationType_DTO { AllowedParents: { Count: > 0 } })
				|| itemArray[middle - 1] is not LocationType_DTO
				|| itemArray[middle] is not LocationType_DTO) {
				return middle;
			}

			int start = middle;
			while (start > 0 && itemArray[start - 1] is LocationType_DTO) {
				start--;
			}

			int end = middle;
			while (end < itemArray.Length && itemArray[end] is LocationType_DTO) {
				end++;
			}

			// The run covers the whole array, so no edge exists to split on.
			if (start == 0 && end == itemArray.Length) {
				return null;
			}

			if (start == 0) {
				return end;
			}

			if (end == itemArray.Length) {
				return start;
			}

			return middle - start <= end - middle ? start : end;
		}

		/// <summary>
		/// Probes each item alone with a full targeted build to learn whether it needs a fallback.
		/// Consecutive items with the same requirement are then grouped. For example, [A ok, B "X",
		/// C "X", D ok] gives [A], [B, C] with reason X, and [D].
		/// </summary>
		private static IEnumerable<StaticDataFallbackIsolationGroup<T>> CreateFallbackIsolationGroups<T>(
			DataContext dc,
			T[] itemArray,
			CancellationToken ct)
			where T : class, IClassCode {
			(bool RequiresFallback, string? FallbackReason)[] requirements = new (bool, string?)[itemArray.Length];
			string? locationTypeFallbackReason = null;

			for (int index = 0; index < itemArray.Length; index++) {
				ct.ThrowIfCancellationRequested();

				bool requiresFallback = TryGetNonTargetedFallbackReason(
					BuildCompletedTargetedStaticDataImport(dc, [itemArray[index]], null, null, ct).Import!,
					out string? fallbackReason);
				requirements[index] = (requiresFallback, fallbackReason);

				// Remembers the first LocationType fallback reason. Every LocationType row is then
				// forced into fallback with that reason, so these rows aren't split between
				// targeted and non-targeted imports.
				if (requiresFallback && itemArray[index] is LocationType_DTO && locationTypeFallbackReason == null) {
					locationTypeFallbackReason = fallbackReason;
				}
			}

			StaticDataFallbackIsolationGroup<T>? currentGroup = null;
			List<T> currentItems = [];

			for (int index = 0; index < itemArray.Length; index++) {
				T item = itemArray[index];
				(bool requiresFallback, string? fallbackReason) = requirements[index];

				if (locationTypeFallbackReason != null && item is LocationType_DTO) {
					fallbackReason = locationTypeFallbackReason;
					requiresFallback = true;
				}

				// A group with no items serves as the comparison key; the finished group gets its
				// items through the with-expression.
				StaticDataFallbackIsolationGroup<T> itemGroup = new([], requiresFallback, fallbackReason);

				if (currentItems.Count != 0 && currentGroup is not null && !itemGroup.HasSameFallbackRequirement(currentGroup)) {
					yield return currentGroup with { Items = currentItems.ToArray() };
					currentItems.Clear();
				}

				currentGroup = itemGroup;
				currentItems.Add(item);
			}

			if (currentItems.Count != 0 && currentGroup is not null) {
				yield return currentGroup with { Items = currentItems.ToArray() };
			}
		}

		/// <summary>
		/// Builds a non-targeted DataModelImport for all items and records the reason and the
		/// top-level item count in telemetry.
		/// </summary>
		private IDataImport BuildStaticDataImportFallbackChunk<T>(
			DataContext dc,
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			string? fallbackReason,
			CancellationToken ct)
			where T : class, IClassCode {
			if (Logger.IsEnabled(LogLevel.Debug)) {
				Logger.LogDebug("Running non-targeted static-data fallback import for {Count} top-level items. Reason: {FallbackReason}.", itemArray.Length, fallbackReason);
			}

			IDataImport import = BuildStaticDataImport(DataImport.NewDataModelImport(dc), itemArray, beforeImport, telemetry, ct);
			telemetry?.RecordFallbackDetails(import, fallbackReason, itemArray.Length);
			return import;
		}

		/// <summary>
		/// Fixed-size chunks with no LocationType exception. For example, 25 items with a size of
		/// 10 give 10, 10 and 5. Null items give an empty list, and a size of zero or less throws.
		/// </summary>
		private static List<T[]> CreateImportItemChunks<T>(IEnumerable<T>? items, int chunkSize, CancellationToken ct)
			where T : class, IClassCode {
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(chunkSize);

			List<T[]> chunks = [];

			if (items == null) {
				return chunks;
			}

			List<T> currentChunk = new(chunkSize);

			foreach (T item in items) {
				ct.ThrowIfCancellationRequested();
				currentChunk.Add(item);

				if (currentChunk.Count == chunkSize) {
					chunks.Add(currentChunk.ToArray());
					currentChunk.Clear();
				}
			}

			if (currentChunk.Count != 0) {
				chunks.Add(currentChunk.ToArray());
			}

			return chunks;
		}

		/// <summary>
		/// Writes one file for each chunk. If any write fails, the files already written are
		/// deleted.
		/// </summary>
		private async Task<List<string>> CreateImportItemChunkFilesAsync<T>(IEnumerable<T>? items, int chunkSize, CancellationToken ct)
			where T : class, IClassCode {
			List<string> chunkFiles = [];
			bool completed = false;

			try {
				foreach (T[] chunk in CreateImportItemChunks(items, chunkSize, ct)) {
					chunkFiles.Add(await WriteImportItemChunkFileAsync(chunk, ct));
				}

				completed = true;
				return chunkFiles;
			} finally {
				if (!completed) {
					DeleteImportChunkFiles(chunkFiles);
				}
			}
		}

		/// <summary>
		/// Creates a staging path and writes the chunk as one JSON array. The file is deleted if
		/// writing or flushing fails, so a path is returned only for a complete file.
		/// </summary>
		private static async Task<string> WriteImportItemChunkFileAsync<T>(T[] chunk, CancellationToken ct)
			where T : class, IClassCode {
			ArgumentNullException.ThrowIfNull(chunk);

			string path = StreamingImportStaging.CreatePath("imms-staticdata", "imms-staticdata");
			bool completed = false;

			try {
				await using FileStream stream = StreamingImportStaging.CreateFile(path, FileOptions.None);
				await using Utf8JsonWriter writer = new(stream);

				WriteStaticDataChunkJsonValue(writer, chunk);
				await writer.FlushAsync(ct);

				completed = true;
				return path;
			} finally {
				if (!completed) {
					StreamingImportStaging.TryDelete(path, out _);
				}
			}
		}

		/// <summary>
		/// A null deserialization result becomes an empty array.
		/// </summary>
		private static async Task<T[]> ReadImportItemChunkFileAsync<T>(ImmsDtoSerializer serializer, string path, CancellationToken ct)
			where T : class, IClassCode {
			ArgumentNullException.ThrowIfNull(serializer);
			ArgumentException.ThrowIfNullOrWhiteSpace(path);

			await using FileStream stream = File.OpenRead(path);
			T[]? items = await serializer.Deserialize<T[]>(stream, ct);
			return items ?? [];
		}

		/// <summary>
		/// Serializes by hand so that every IClassCode object, including nested ones and those in
		/// collections, is written with its classCode property. String and byte[] are tested before
		/// IEnumerable; otherwise they would be written as arrays of characters or numbers.
		/// </summary>
		private static void WriteStaticDataChunkJsonValue(Utf8JsonWriter writer, object? value) {
			switch (value) {
				case null:
					writer.WriteNullValue();
					return;
				case string or byte[]:
					JsonSerializer.Serialize(writer, value, value.GetType(), StaticDataChunkJsonOptions);
					return;
				case IClassCode classCode:
					WriteStaticDataClassCodeValue(writer, classCode);
					return;
				case IEnumerable enumerable:
					writer.WriteStartArray();

					foreach (object? item in enumerable) {
						WriteStaticDataChunkJsonValue(writer, item);
					}

					writer.WriteEndArray();
					return;
				default:
					JsonSerializer.Serialize(writer, value, value.GetType(), StaticDataChunkJsonOptions);
					return;
			}
		}

		/// <summary>
		/// Writes classCode first, then each readable non-null property of the runtime type.
		/// Properties come from the default serializer metadata, and names go through the chunk
		/// options' naming policy. A property that maps to classCode is skipped so the key isn't
		/// written twice.
		/// </summary>
		private static void WriteStaticDataClassCodeValue(Utf8JsonWriter writer, IClassCode value) {
			writer.WriteStartObject();
			writer.WriteString("classCode", value.ClassCode);

			foreach (JsonPropertyInfo property in JsonSerializerOptions.Default.GetTypeInfo(value.GetType()).Properties) {
				if (property.Get == null) {
					continue;
				}

				string name = StaticDataChunkJsonOptions.PropertyNamingPolicy?.ConvertName(property.Name) ?? property.Name;

				if (name == "classCode") {
					continue;
				}

				object? propertyValue = property.Get(value);

				if (propertyValue == null) {
					continue;
				}

				writer.WritePropertyName(name);
				WriteStaticDataChunkJsonValue(writer, propertyValue);
			}

			writer.WriteEndObject();
		}

		/// <summary>
		/// Removes staging files for the given paths and accepts null.
		/// </summary>
		private void DeleteImportChunkFiles(IEnumerable<string>? chunkFiles) {
			StreamingImportStaging.DeleteFiles(chunkFiles, Logger, "static-data");
		}

		private static void TryDeleteImportChunkFile(string chunkFile) {
			StreamingImportStaging.TryDelete(chunkFile, out _);
		}

		/// <summary>
		/// The targeted builder's result is cast to TargetedDataModelImport, which callers need for
		/// Count and Models.
		/// </summary>
		private static TargetedDataModelImport BuildTargetedStaticDataImport<T>(
			DataContext dc,
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			CancellationToken ct)
			where T : class, IClassCode {
			return (TargetedDataModelImport)BuildStaticDataImport(
				DataImport.NewTargetedDataModelImport(dc, nameof(UpdateStaticDataNetworkAction)),
				itemArray,
				beforeImport,
				telemetry,
				ct);
		}

		/// <summary>
		/// Builds in full with no budget, so Overflowed is always false.
		/// </summary>
		private static StaticDataTargetedBuildResult BuildCompletedTargetedStaticDataImport<T>(
			DataContext dc,
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			CancellationToken ct)
			where T : class, IClassCode {
			TargetedDataModelImport import = BuildTargetedStaticDataImport(dc, itemArray, beforeImport, telemetry, ct);
			return new StaticDataTargetedBuildResult(import, import.Count, false);
		}

		/// <summary>
		/// Adds items one at a time and returns an overflow result at the first item that pushes
		/// the expanded count past the limit, without building. The hook is attached before the
		/// items, and a build attempt is recorded only for a completed build.
		/// </summary>
		private static StaticDataTargetedBuildResult BuildBudgetedTargetedStaticDataImport<T>(
			T[] itemArray,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			int maxExpandedModelCount,
			CancellationToken ct)
			where T : class, IClassCode {
			TargetedSqliteDataModelImportBuilder builder = new(nameof(UpdateStaticDataNetworkAction), false);
			int expandedModelCount = 0;

			telemetry?.RecordProbeBuild();

			if (beforeImport != null) {
				builder.RunBeforeImport(beforeImport);
			}

			foreach (T item in itemArray) {
				ct.ThrowIfCancellationRequested();

				if (builder.AddAndReportCountBudgetExceeded(item, maxExpandedModelCount, out expandedModelCount, ct)) {
					telemetry?.RecordProbeOverflow(expandedModelCount);
					return StaticDataTargetedBuildResult.Overflow(expandedModelCount);
				}
			}

			telemetry?.RecordBuildAttempt();
			return new StaticDataTargetedBuildResult((TargetedDataModelImport)builder.Build(ct), expandedModelCount, false);
		}

		/// <summary>
		/// Returns the name of the first table whose handler can't use a targeted id map for this
		/// import's set of models, or null and false when all of them can.
		/// </summary>
		private static bool TryGetNonTargetedFallbackReason(TargetedDataModelImport targetedImport, out string? fallbackReason) {
			ArgumentNullException.ThrowIfNull(targetedImport);

			foreach (IDataModelMap map in targetedImport.Models) {
				IDataModelImportHandler handler = DataModelImportHandler.ByTable[map.Name];

				if (!handler.SupportsTargetedIdMap(targetedImport.Models)) {
					fallbackReason = handler.TableName;
					return true;
				}
			}

			fallbackReason = null;
			return false;
		}

		/// <summary>
		/// Shared final step of both targeted and fallback builds. It attaches the optional hook,
		/// counts a build attempt, adds all items and builds the import.
		/// </summary>
		private static IDataImport BuildStaticDataImport<T>(
			IDataImportBuilder<IClassCode> builder,
			IEnumerable<T> items,
			Func<DataContext, CancellationToken, Task>? beforeImport,
			StaticDataImportTelemetry? telemetry,
			CancellationToken ct)
			where T : class, IClassCode {
			if (beforeImport != null) {
				builder = builder.RunBeforeImport(beforeImport);
			}

			telemetry?.RecordBuildAttempt();
			return builder.AddRange(items, ct).Build(ct);
		}
	}
}
