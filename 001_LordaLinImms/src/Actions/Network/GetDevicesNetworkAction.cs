/*
 * Loads device records for a fixed set of device sync ids from the server and imports them into
 * the local data store, in two steps: FetchData, then ProcessData. When streaming import is
 * enabled and the client uses a JsonDtoSerializer, the response is parsed as it arrives and split
 * into JSON chunk files on disk, sized by an expanded-model budget. ProcessData then replays those
 * files as imports inside one transaction. Otherwise the whole response is kept in memory and
 * imported at once. Both paths retry without dependencies on a known 409 conflict. The staged path
 * can also fall back to the in-memory path.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Utilities;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace LordaLin.Imms.Actions.Network
{
    public sealed class GetDevicesNetworkAction : DeviceNetworkAction, ITwoStepNetworkAction
    {
        private readonly ILogger logger = Logging.GetLogger<GetDevicesNetworkAction>();
        private static readonly JsonSerializerOptions ChunkJsonOptions =
            JsonDtoSerializer.CreateDefaultSettings();

        /// <summary>
        /// Never null or empty, as the constructor enforces; sent as DeviceIds in every request
        /// this action makes.
        /// </summary>
        private readonly ISet<long> deviceSyncIds;
        private readonly StreamingImportMemoryRelief memoryRelief;
        private const string TypeName = nameof(GetDevicesNetworkAction);
        /// <summary>
        /// Holds the in-memory response between FetchData and ProcessData on the non-streaming
        /// path; null on the streaming path.
        /// </summary>
        private HttpResult<MobileListResult<Device_MDTO>>? result;
        /// <summary>
        /// When non-null, ProcessData takes the staged path; set only after every chunk of a fetch
        /// was written, and cleared together with streamingSerializer.
        /// </summary>
        private List<string>? streamingChunkFiles;
        private JsonDtoSerializer? streamingSerializer;

        /// <summary>
        /// Marks failures writing local chunk files, so ShouldFallbackToNonStreaming can tell them
        /// apart from network or parse failures and not retry over HTTP.
        /// </summary>
        private sealed class LocalStagingIOException : IOException
        {
            public LocalStagingIOException(string message, IOException innerException)
                : base(message, innerException)
            {
            }
        }

        public GetDevicesNetworkAction(ISet<long> deviceSyncIds, StreamingImportMemoryRelief? memoryRelief = null)
        {
            this.deviceSyncIds = deviceSyncIds ?? throw new ArgumentNullException(nameof(deviceSyncIds));

            // An empty set throws InvalidOperationException whose message is just the parameter
            // name.
            if (!deviceSyncIds.Any())
            {
                throw new InvalidOperationException(nameof(deviceSyncIds));
            }

            this.memoryRelief = memoryRelief ?? StreamingImportMemoryRelief.Default;
        }

        public async Task FetchData(ImmsClient client, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(client);
            ct.ThrowIfCancellationRequested();

            var stepWatch = Stopwatch.StartNew();
            logger.LogInformation("Loading {DeviceSyncIdsCount} devices ...", deviceSyncIds.Count);

            // Clears files, serializer and response left by an earlier fetch, so FetchData can run
            // again on the same instance without mixing old and new data.
            DeleteStreamingChunks();
            result?.Dispose();
            result = null;

            // Streaming also requires the client's serializer to be a JsonDtoSerializer; any other
            // serializer drops to the in-memory path below even when the flag is on.
            if (BranchBehaviors.IsUsingStreamingJsonImport)
            {
                if (client.DtoSerializer is JsonDtoSerializer serializer)
                {
                    try
                    {
                        var count = await StageStreamingChunksWithDependencyFallbackAsync(
                            client,
                            serializer,
                            ct)
                            .ConfigureAwait(false);
                        streamingSerializer = serializer;
                        logger.LogInformation(
                            "Staged {Count} streaming devices. Elapsed: {Elapsed}",
                            count,
                            stepWatch.Elapsed);
                    }
                    catch (Exception ex) when (ShouldFallbackToNonStreaming(ex, ct))
                    {
                        DeleteStreamingChunks();
                        logger.LogWarning(ex, "Streaming fetch failed, falling back to non-streaming");
                        result = await FetchDevicesWithDependencyFallbackAsync(client, ct);
                    }

                    // Returns on both streaming outcomes, so the final "Finished loading" log is
                    // written only for the plain in-memory path.
                    return;
                }
            }

            result = await FetchDevicesWithDependencyFallbackAsync(client, ct);
            logger.LogInformation("Finished loading devices. Elapsed: {Elapsed}", stepWatch.Elapsed);
        }

        public async Task ProcessData(DataContext dc, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            ct.ThrowIfCancellationRequested();

            if (streamingChunkFiles is not null)
            {
                // Staged chunks win over any in-memory result; the files are deleted once the
                // import ends, whether it succeeds or throws.
                await ImportStagedChunksAsync(dc, streamingChunkFiles, streamingSerializer!, ct);
                return;
            }

            var content = result?.Content;
            // Drops the reference before importing, so a second ProcessData without a new fetch
            // finds no content and only logs that no data was returned.
            result = null;
            await ProcessContentAsync(dc, content, ct);
        }

        private async Task ProcessContentAsync(DataContext dc, MobileListResult<Device_MDTO>? content, CancellationToken ct)
        {
            var stepWatch = Stopwatch.StartNew();
            logger.LogInformation("Building data import ...");

            var dataImportBuilder = DataImport.NewDataModelImport(dc);

            // Null content, null Data or an empty list all log and return without building or
            // running an import.
            if (content?.Data is not null && content.Data.Any())
            {
                dataImportBuilder.AddRange(content.Data, ct);
            }
            else
            {
                logger.LogInformation("No device data returned");
                return;
            }

            var import = dataImportBuilder.Build(ct);

            logger.LogInformation(
                "Import created with {Count} items. Elapsed: {Elapsed}",
                content.Data.Count,
                stepWatch.Elapsed);

            ct.ThrowIfCancellationRequested();
            stepWatch.Restart();

            await import.RunImport(dc, ct);

            logger.LogInformation(
                "Import finished running. Elapsed: {Elapsed}",
                stepWatch.Elapsed);
        }

        public async Task Execute(DataContext dc, ImmsClient client, CancellationToken ct = default)
        {
            ArgumentNullException.ThrowIfNull(dc);
            ArgumentNullException.ThrowIfNull(client);

            var totalWatch = Stopwatch.StartNew();
            logger.LogInformation("Executing {TypeName} ...", TypeName);

            ct.ThrowIfCancellationRequested();
            await FetchData(client, ct);
            ct.ThrowIfCancellationRequested();
            await ProcessData(dc, ct);

            logger.LogInformation(
                "{TypeName} completed. Elapsed: {Elapsed}",
                TypeName,
                totalWatch.Elapsed);
        }

        private async Task<HttpResult<MobileListResult<Device_MDTO>>> FetchDevicesWithDependencyFallbackAsync(
            ImmsClient client,
            CancellationToken ct)
        {
            try
            {
                return await client.Device.Devices(CreateDevicePostIdsGetData(skipDependencies: false), ct);
            }
            catch (HttpStatusCodeException ex) when (IsKnownDeviceDependencyConflict(ex))
            {
                logger.LogWarning(
                    ex,
                    "{TypeName} failed loading devices with dependencies; retrying without dependencies. DeviceSyncIdsCount: {DeviceSyncIdsCount}",
                    TypeName,
                    deviceSyncIds.Count);

                return await client.Device.Devices(CreateDevicePostIdsGetData(skipDependencies: true), ct);
            }
        }

        private async Task<int> StageStreamingChunksWithDependencyFallbackAsync(
            ImmsClient client,
            JsonDtoSerializer serializer,
            CancellationToken ct)
        {
            try
            {
                return await StageStreamingChunksAsync(
                    client,
                    serializer,
                    skipDependencies: false,
                    ct)
                    .ConfigureAwait(false);
            }
            catch (HttpStatusCodeException ex) when (IsKnownDeviceDependencyConflict(ex))
            {
                // Deletes any files from the first attempt before the retry, so a retry fetch
                // cannot stage duplicate devices.
                DeleteStreamingChunks();
                logger.LogWarning(
                    ex,
                    "{TypeName} failed streaming devices with dependencies; retrying without dependencies. DeviceSyncIdsCount: {DeviceSyncIdsCount}",
                    TypeName,
                    deviceSyncIds.Count);

                return await StageStreamingChunksAsync(
                    client,
                    serializer,
                    skipDependencies: true,
                    ct)
                    .ConfigureAwait(false);
            }
            catch
            {
                DeleteStreamingChunks();
                throw;
            }
        }

        private async Task<int> StageStreamingChunksAsync(
            ImmsClient client,
            JsonDtoSerializer serializer,
            bool skipDependencies,
            CancellationToken ct)
        {
            // The resolved size is used as a budget of expanded models per chunk, not as a count
            // of devices.
            var chunkSize = StreamingImportHelper.ResolveChunkSize(
                BranchBehaviors.ImportChunkSize,
                10000,
                TypeName);

            using var request = client.Device.NewDevicesRequest(CreateDevicePostIdsGetData(skipDependencies));
            using var response = await SendStreamingDevicesRequestAsync(client, request, ct).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                // A non-success status becomes an HttpStatusCodeException, so the caller's
                // dependency-conflict filter and fallback rules can inspect status and body.
                throw await HttpStatusCodeException.CreateFromAsync(response, ct).ConfigureAwait(false);
            }

            var chunkFiles = new List<string>();
            try
            {
                var count = await ParseAndStageDeviceChunksAsync(response, serializer, chunkSize, chunkFiles, ct);
                // Published only after parsing and writing finish, so ProcessData never sees a
                // partial list.
                streamingChunkFiles = chunkFiles;
                return count;
            }
            catch
            {
                // Removes files already written for this attempt, because they were not yet
                // assigned to streamingChunkFiles and DeleteStreamingChunks would miss them.
                StreamingImportStaging.DeleteFiles(chunkFiles, logger, "device");
                throw;
            }
        }

        private async Task<int> ParseAndStageDeviceChunksAsync(
            HttpResponseMessage response,
            JsonDtoSerializer serializer,
            int maxExpandedModelCount,
            ICollection<string> chunkFiles,
            CancellationToken ct)
        {
            await using var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            // Tracks the expanded-model count of the current chunk; it is replaced with a fresh
            // builder whenever a chunk is written.
            var builder = NewDeviceImportBuilder();
            var currentChunk = new List<Device_MDTO>();
            var count = 0;

            // Writes the pending devices as one file. It first builds a throwaway targeted import
            // of them, so an unsupported chunk throws before anything reaches disk.
            async Task FlushCurrentChunkAsync()
            {
                if (currentChunk.Count == 0)
                {
                    return;
                }

                StreamingImportHelper.EnsureTargetedImportSupported(
                    (TargetedDataModelImport)NewDeviceImportBuilder()
                        .AddRange(currentChunk, ct)
                        .Build(ct));

                await WriteDeviceChunkFileAsync(currentChunk, chunkFiles, ct);
                builder = NewDeviceImportBuilder();
                currentChunk.Clear();
            }

            await serializer.DeserializeDataAndIdsFromStreamAsync<Device_MDTO>(
                stream,
                async item =>
                {
                    ct.ThrowIfCancellationRequested();
                    count++;

                    // Example with a budget of 10000 and devices A, B and C expanding to 4000,
                    // 5000 and 3000 models. A and B fit (9000), so the chunk becomes [A, B]. C
                    // would make 12000, so [A, B] is flushed and C starts a new chunk, which the
                    // final flush writes.
                    if (builder.AddAndReportCountBudgetExceeded(item, maxExpandedModelCount, out _, ct))
                    {
                        // A single device over the budget with nothing pending is written alone to
                        // its own file rather than dropped or split.
                        if (currentChunk.Count == 0)
                        {
                            // Builds the device on its own to get its expanded-model count for the
                            // warning and to check that the import is supported.
                            var singleModelImport = BuildTargetedImport(item, ct);
                            logger.LogWarning(
                                "Writing a single oversized device graph with {ExpandedModelCount} expanded models because it exceeds the configured budget {Budget}.",
                                singleModelImport.Count,
                                maxExpandedModelCount);

                            await WriteDeviceChunkFileAsync([item], chunkFiles, ct);
                            builder = NewDeviceImportBuilder();
                        }
                        else
                        {
                            // Replaces the builder before flushing, so the builder that already
                            // counted this item is discarded.
                            builder = NewDeviceImportBuilder();
                            await FlushCurrentChunkAsync();
                            // Re-adds the item to the fresh builder so its models count toward the
                            // next chunk; the item joins that chunk whatever the result.
                            builder.AddAndReportCountBudgetExceeded(item, maxExpandedModelCount, out _, ct);
                            currentChunk.Add(item);
                        }
                    }
                    else
                    {
                        currentChunk.Add(item);
                    }
                },
                cancellationToken: ct);

            // Writes the trailing partial chunk; with zero devices nothing is written and the
            // count returned is 0.
            await FlushCurrentChunkAsync();

            return count;
        }

        private async Task ImportStagedChunksAsync(
            DataContext dc,
            IEnumerable<string> chunkFiles,
            JsonDtoSerializer serializer,
            CancellationToken ct)
        {
            try
            {
                // All chunk imports run in one transaction, so a failure in any chunk leaves none
                // of them applied, if the transaction rolls back.
                var total = await DataImport.RunDataModelImportsInSingleTransactionAsync(
                    dc,
                    ReadStagedImportsAsync(chunkFiles, serializer, ct),
                    ct);

                logger.LogInformation(
                    "{TypeName} staged streaming import completed. Changes: {TotalChanges}",
                    TypeName,
                    total);
            }
            finally
            {
                DeleteStreamingChunks();
            }
        }

        private static TargetedSqliteDataModelImportBuilder NewDeviceImportBuilder() =>
            new("device streaming import", useDeviceGraphIdMaps: true);

        private static TargetedDataModelImport BuildTargetedImport(Device_MDTO device, CancellationToken ct)
        {
            var import = (TargetedDataModelImport)NewDeviceImportBuilder()
                .Add(device)
                .Build(ct);

            StreamingImportHelper.EnsureTargetedImportSupported(import);
            return import;
        }

        private static async Task WriteDeviceChunkFileAsync(
            IEnumerable<Device_MDTO> chunk,
            ICollection<string> chunkFiles,
            CancellationToken ct)
        {
            try
            {
                var path = StreamingImportStaging.CreatePath("imms-devices", "imms-devices");
                var completed = false;

                try
                {
                    // The path is added to chunkFiles only after the writer has flushed, so a
                    // partly written file is never listed and is deleted in the finally block.
                    await using var stream = StreamingImportStaging.CreateFile(
                        path,
                        FileOptions.Asynchronous | FileOptions.SequentialScan);
                    await using var writer = new Utf8JsonWriter(stream);

                    WriteChunkJsonValue(writer, chunk);
                    await writer.FlushAsync(ct);

                    chunkFiles.Add(path);
                    completed = true;
                }
                finally
                {
                    if (!completed)
                    {
                        StreamingImportStaging.TryDelete(path, out _);
                    }
                }
            }
            catch (IOException ex) when (ex is not LocalStagingIOException)
            {
                throw new LocalStagingIOException("Unable to write the staged device chunk.", ex);
            }
        }

        private static async Task<Device_MDTO[]> ReadDeviceChunkFileAsync(
            JsonDtoSerializer serializer,
            string path,
            CancellationToken ct)
        {
            await using var stream = File.OpenRead(path);
            var devices = await serializer.Deserialize<Device_MDTO[]>(stream, ct);
            // A file holding JSON null yields an empty array, so that chunk imports nothing
            // instead of failing.
            return devices ?? [];
        }

        /// <summary>
        /// Hand-written recursive serializer for chunk files. Objects with a class code are written
        /// with "classCode" first, so the type information travels with the data.
        /// </summary>
        private static void WriteChunkJsonValue(Utf8JsonWriter writer, object? value)
        {
            switch (value)
            {
                case null:
                    writer.WriteNullValue();
                    break;
                // Strings and byte arrays are handled before the IEnumerable case, otherwise a
                // string would become an array of characters and a byte array an array of numbers.
                case string or byte[]:
                    JsonSerializer.Serialize(writer, value, value.GetType(), ChunkJsonOptions);
                    break;
                // This case comes before IEnumerable, so a class-coded object that is also
                // enumerable is still written as an object with its properties.
                case IClassCode classCode:
                    writer.WriteStartObject();
                    writer.WriteString("classCode", classCode.ClassCode);

                    // Property metadata comes from the default options, while names below are
                    // converted with ChunkJsonOptions' naming policy.
                    var properties = System.Text.Json.JsonSerializerOptions.Default.GetTypeInfo(classCode.GetType()).Properties;

                    foreach (var property in properties)
                    {
                        if (property.Get is null)
                        {
                            continue;
                        }

                        var name = ChunkJsonOptions.PropertyNamingPolicy?.ConvertName(property.Name) ?? property.Name;
                        // Skips a property whose converted name is "classCode", so the key written
                        // above appears only once.
                        if (name == "classCode")
                        {
                            continue;
                        }

                        var propertyValue = property.Get(classCode);
                        // Null property values are omitted rather than written as JSON null.
                        if (propertyValue is null)
                        {
                            continue;
                        }

                        writer.WritePropertyName(name);
                        WriteChunkJsonValue(writer, propertyValue);
                    }

                    writer.WriteEndObject();
                    break;
                case System.Collections.IEnumerable enumerable:
                    writer.WriteStartArray();
                    foreach (var item in enumerable)
                    {
                        WriteChunkJsonValue(writer, item);
                    }

                    writer.WriteEndArray();
                    break;
                default:
                    JsonSerializer.Serialize(writer, value, value.GetType(), ChunkJsonOptions);
                    break;
            }
        }

        /// <summary>
        /// Lazy sequence: each file is read and built only when the transaction runner asks for the
        /// next import, so one chunk's devices are in memory at a time.
        /// </summary>
        private async IAsyncEnumerable<IDataImport> ReadStagedImportsAsync(
            IEnumerable<string> chunkFiles,
            JsonDtoSerializer serializer,
            [EnumeratorCancellation] CancellationToken ct)
        {
            foreach (var chunkFile in chunkFiles)
            {
                ct.ThrowIfCancellationRequested();
                var devices = await ReadDeviceChunkFileAsync(serializer, chunkFile, ct);
                var import = (TargetedDataModelImport)NewDeviceImportBuilder().AddRange(devices, ct).Build(ct);
                StreamingImportHelper.EnsureTargetedImportSupported(import);
                yield return import;

                // Runs when the consumer asks for the next item, after it has finished with the
                // import just yielded.
                memoryRelief.RelieveAfterFlush(TypeName);
            }
        }

        private static async Task<HttpResponseMessage> SendStreamingDevicesRequestAsync(
            ImmsClient client,
            HttpRequestMessage request,
            CancellationToken ct)
        {
            try
            {
                // ResponseHeadersRead returns once headers arrive, so the body can be parsed as a
                // stream instead of being buffered whole.
                return await client.HttpClient
                    .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
            {
                throw new TimeoutException(
                    $"HTTP request timeout ({client.HttpClient.Timeout}) -- {request.Method} {request.RequestUri}",
                    ex);
            }
        }

        /// <summary>
        /// Null content never matches; both messages are compared case-insensitively, and only
        /// together with status 409.
        /// </summary>
        private static bool IsKnownDeviceDependencyConflict(HttpStatusCodeException ex) =>
            ex.StatusCode == HttpStatusCode.Conflict
            && (ex.Content?.Contains("Processing error", StringComparison.OrdinalIgnoreCase) == true
                || ex.Content?.Contains("Location IDs are not specified", StringComparison.OrdinalIgnoreCase) == true);

        /// <summary>
        /// Local staging IO errors, 404 and 409 never fall back; any other exception falls back
        /// only if the shared helper agrees.
        /// </summary>
        private static bool ShouldFallbackToNonStreaming(Exception ex, CancellationToken ct) =>
            ex is not LocalStagingIOException
            and not HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound or HttpStatusCode.Conflict }
            && StreamingImportHelper.ShouldFallbackToNonStreaming(ex, ct);

        private DevicePostIdsGetData CreateDevicePostIdsGetData(bool skipDependencies) =>
            new()
            {
                DeviceIds = deviceSyncIds,
                SkipDependencies = skipDependencies
            };

        /// <summary>
        /// Safe to call repeatedly; it also resets the serializer so ProcessData cannot use a stale
        /// pairing.
        /// </summary>
        private void DeleteStreamingChunks()
        {
            StreamingImportStaging.DeleteFiles(streamingChunkFiles, logger, "device");
            streamingChunkFiles = null;
            streamingSerializer = null;
        }

        /// <summary>
        /// Disposes any unprocessed response and deletes staged files, so chunk files do not
        /// outlive the action.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            result?.Dispose();
            DeleteStreamingChunks();
        }
    }
}
