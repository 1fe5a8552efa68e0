using Microsoft.Extensions.Logging;
using System.Text.Json;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Import;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Actions.Network;

/// <summary>
/// Helper for streaming-based import operations that deserialize and persist data
/// incrementally without loading the entire response into memory.
/// </summary>
public static class StreamingImportHelper
{
	private static readonly ILogger Logger = Logging.GetLogger(typeof(StreamingImportHelper));

	/// <summary>
	/// Returns true when <paramref name="exception"/> represents a streaming import fault that can be safely retried via the non-streaming import path.
	/// Cancellation is always excluded and leaves the caller responsible for propagation.
	/// </summary>
	public static bool ShouldFallbackToNonStreaming(Exception exception, CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(exception);

		// Cancellation is checked on both the token and the exception type, so a cancelled run is
		// never retried through the buffered path.
		return !ct.IsCancellationRequested
			&& exception is not OperationCanceledException
			&& (exception is HttpRequestException
				or JsonException
				or IOException
				or TimeoutException
				or UnsupportedStreamingTargetedImportException);
	}

	/// <summary>
	/// Verifies that a targeted import can be built and executed from the IDs stream alone.
	/// </summary>
	internal static void EnsureTargetedImportSupported(TargetedDataModelImport import)
	{
		ArgumentNullException.ThrowIfNull(import);
		foreach (var map in import.Models)
		{
			// Indexing ByTable throws when a model name has no registered handler, so unknown
			// tables fail here rather than mid-stream.
			var handler = DataModelImportHandler.ByTable[map.Name];
			if (!handler.SupportsTargetedIdMap(import.Models))
			{
				// DeviceContract is the one table allowed to lack targeted ID map support, and
				// only when device graph ID maps are in use.
				if (import.UseDeviceGraphIdMaps && handler.TableName == nameof(DeviceContract)) continue;
				// This exception is one of the fault types that ShouldFallbackToNonStreaming
				// accepts, so the caller can switch to the buffered import.
				throw new UnsupportedStreamingTargetedImportException { TableName = handler.TableName };
			}
		}
	}

	/// <summary>
	/// Resolves effective streaming chunk size from endpoint overrides with safe default fallback.
	/// </summary>
	public static int ResolveChunkSize(int? configuredChunkSize, int defaultChunkSize, string scope)
	{
		if (defaultChunkSize <= 0)
			throw new ArgumentOutOfRangeException(nameof(defaultChunkSize), "Default chunk size must be greater than zero.");

		var chunkSize = configuredChunkSize ?? defaultChunkSize;
		// Zero or negative configured values fall back to the default; for example a configured 0
		// with default 500 yields 500 and logs a warning.
		if (chunkSize > 0)
			return chunkSize;

		Logger.LogWarning(
			"Invalid import chunk size {ChunkSize} for {Scope}. Falling back to default {DefaultChunkSize}.",
			chunkSize,
			scope,
			defaultChunkSize);

		return defaultChunkSize;
	}

	/// <summary>
	/// Fetches data from a streaming endpoint, deserializes items one at a time,
	/// and adds each to the provided import builder. Memory usage stays bounded
	/// regardless of response size.
	/// </summary>
	/// <typeparam name="T">The DTO type to deserialize</typeparam>
	/// <param name="client">The ImmsClient to use for the request</param>
	/// <param name="requestFactory">Factory to create HTTP request messages</param>
	/// <param name="builderAccessor">Returns the import builder to add data to</param>
	/// <param name="idsOut">Optional collection to track fetched IDs</param>
	/// <param name="ct">Cancellation token</param>
	/// <returns>The number of items imported</returns>
	public static async Task<int> FetchAndImportStreamingAsync<T>(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		Func<IDataImportBuilder<IClassCode>> builderAccessor,
		  ICollection<long>? idsOut = null,
		  Func<T, Task>? itemCallback = null,
		  CancellationToken ct = default,
		  JsonDtoSerializer.MobileListStreamMetadata? metadata = null,
		  Action<T>? prepareItem = null
	)
		where T : class, IClassCode
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);
		ArgumentNullException.ThrowIfNull(builderAccessor);

		var serializer = client.DtoSerializer as JsonDtoSerializer
			?? throw new NotSupportedException("Streaming import requires JsonDtoSerializer");

		using var request = requestFactory();
		Logger.LogDebug("Streaming import: {Method} {Uri}", request.Method, request.RequestUri);

		// The response is disposed when the method returns, which also ends the network stream
		// after deserialization completes.
		using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		await using var _ = stream.ConfigureAwait(false);

		var count = 0;
		await serializer.DeserializeDataAndIdsFromStreamAsync<T>(
			stream,
			async item =>
			{
				ct.ThrowIfCancellationRequested();
				prepareItem?.Invoke(item);
				// The builder is fetched again for every item, so the accessor may hand back a
				// different builder between items.
				builderAccessor().Add(item);
				// Progress is logged every 5000 items and memory every 20000, so memory is
				// reported on every fourth progress line.
				if (++count % 5000 == 0)
				{
					Logger.LogDebug("Streaming import progress: {Count:N0} items processed", count);
				}
				if (count % 20000 == 0)
				{
					var managedMb = MemoryPressureMonitor.GetManagedMemoryMb();
					var pressure = MemoryPressureMonitor.GetRawMemoryPressure();
					Logger.LogDebug("Streaming import memory: {ManagedMb:N0}MB ({Pressure:P1})", managedMb, pressure);
				}

				if (itemCallback is not null)
				{
					// The callback runs after the item is added to the builder, so it sees items
					// already staged for import.
					await itemCallback(item).ConfigureAwait(false);
				}
			},
			idsOut,
			metadata,
			ct).ConfigureAwait(false);

		Logger.LogInformation("Streaming import complete: {Count:N0} total items from {Uri}",
			count, request.RequestUri);

		return count;
	}

	/// <summary>
	/// Fetches and imports data in fixed-size chunks while streaming larger result sets.
	/// Use for flatter DTO collections where callback payloads can remain bounded.
	/// </summary>
	public static async Task<int> FetchDataChunksStreamingAsync<T>(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		int chunkSize,
		Func<T[], Task> chunkCallback,
		CancellationToken ct = default)
		where T : class, IClassCode
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);
		ArgumentNullException.ThrowIfNull(chunkCallback);
		ArgumentOutOfRangeException.ThrowIfNegativeOrZero(chunkSize);

		var serializer = client.DtoSerializer as JsonDtoSerializer
			?? throw new NotSupportedException("Streaming import requires JsonDtoSerializer");

		using var request = requestFactory();
		if (Logger.IsEnabled(LogLevel.Debug))
			Logger.LogDebug("Streaming chunk fetch: {Method} {Uri}", request.Method, request.RequestUri);

		using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		await using var _ = stream.ConfigureAwait(false);

		// The list is sized to one chunk and reused after each flush, so at most chunkSize items
		// are held before the callback runs.
		var currentChunk = new List<T>(chunkSize);
		var count = 0;

		async Task FlushChunkAsync()
		{
			if (currentChunk.Count == 0)
				return;

			// The callback receives a copy, so clearing the list for the next chunk does not
			// change an array it still holds.
			var chunkArray = currentChunk.ToArray();
			currentChunk.Clear();

			await chunkCallback(chunkArray).ConfigureAwait(false);
		}

		await serializer.DeserializeDataAndIdsFromStreamAsync<T>(
			stream,
			async item =>
		{
			ct.ThrowIfCancellationRequested();

			currentChunk.Add(item);
			count++;

			// Equality is enough because the list is cleared every time it reaches chunkSize and
			// so never grows past it.
			if (currentChunk.Count == chunkSize)
				await FlushChunkAsync().ConfigureAwait(false);

			if (count % 5000 == 0 && Logger.IsEnabled(LogLevel.Debug))
			{
				Logger.LogDebug("Streaming chunk fetch progress: {Count:N0} items processed", count);
			}
		},
			cancellationToken: ct).ConfigureAwait(false);

		// Sends the final partial chunk; nothing is sent when the item count is an exact multiple
		// of chunkSize or zero.
		await FlushChunkAsync().ConfigureAwait(false);

		if (Logger.IsEnabled(LogLevel.Information))
			Logger.LogInformation("Streaming chunk fetch complete: {Count:N0} total items from {Uri}",
				count, request.RequestUri);

		return count;
	}

	/// <summary>
	/// Fetches data as id->payload entries for static-data name resolution and streams each item.
	/// </summary>
	public static async Task<int> FetchStaticDataEntitiesStreamingAsync(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		Func<string, IModelId, Task> itemCallback,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);
		ArgumentNullException.ThrowIfNull(itemCallback);

		var serializer = client.DtoSerializer as JsonDtoSerializer
			?? throw new NotSupportedException("Streaming import requires JsonDtoSerializer");

		using var request = requestFactory();
		if (Logger.IsEnabled(LogLevel.Debug))
			Logger.LogDebug("Streaming static-data fetch: {Method} {Uri}", request.Method, request.RequestUri);

		using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
		response.EnsureSuccessStatusCode();

		var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		await using var _ = stream.ConfigureAwait(false);

		var count = 0;
		await serializer.DeserializeStaticDataEntitiesFromStreamAsync(
			stream,
			async (entityName, item) =>
			{
				ct.ThrowIfCancellationRequested();

				count++;
				if (count % 5000 == 0 && Logger.IsEnabled(LogLevel.Debug))
				{
					Logger.LogDebug("Streaming static-data fetch progress: {Count:N0} items processed", count);
				}

				await itemCallback(entityName, item).ConfigureAwait(false);
			},
			ct).ConfigureAwait(false);

		if (Logger.IsEnabled(LogLevel.Information))
			Logger.LogInformation("Streaming static-data fetch complete: {Count:N0} total items from {Uri}",
				count, request.RequestUri);

		return count;
	}

	/// <summary>
	/// Fetches a MobileListResult via streaming (payload streams directly from network),
	/// materializing IModelId items and IDs from the stream without buffering the full payload.
	/// </summary>
	public static async Task<HttpResult<MobileListResult<T>>> FetchMobileListStreamingAsync<T>(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		CancellationToken ct = default)
		where T : class, IModelId
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);

		var serializer = client.DtoSerializer as JsonDtoSerializer
			?? throw new NotSupportedException("Streaming import requires JsonDtoSerializer");

		using var request = requestFactory();
		Logger.LogDebug("Streaming list fetch: {Method} {Uri}", request.Method, request.RequestUri);

		using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
		if (!response.IsSuccessStatusCode)
			throw await HttpStatusCodeException.CreateFromAsync(response, ct).ConfigureAwait(false);

		var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		await using var _ = stream.ConfigureAwait(false);

		// Unlike the other streaming methods, this one keeps every item in memory, so memory grows
		// with the list size.
		var data = new List<T>();
		// A set, so IDs that appear twice in the stream are stored once.
		var ids = new HashSet<long>();
		await serializer.DeserializeDataAndIdsFromStreamAsync<T>(
			stream,
			item =>
			{
				data.Add(item);
				return Task.CompletedTask;
			},
			ids,
			cancellationToken: ct).ConfigureAwait(false);

		var result = new MobileListResult<T>
		{
			Data = data,
			Ids = ids,
		};

		return HttpResult<MobileListResult<T>>.CreateFrom(response, result);
	}

	/// <summary>
	/// Fetches an IdListResult via streaming, deserializing from the raw response stream.
	/// </summary>
	public static async Task<HttpResult<IdListResult>> FetchIdListStreamingAsync(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);

		using var request = requestFactory();
		Logger.LogDebug("Streaming ID list fetch: {Method} {Uri}", request.Method, request.RequestUri);

		using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
		if (!response.IsSuccessStatusCode)
			throw await HttpStatusCodeException.CreateFromAsync(response, ct).ConfigureAwait(false);

		var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
		await using var _ = stream.ConfigureAwait(false);

		var result = await client.DtoSerializer.Deserialize<IdListResult>(stream, ct).ConfigureAwait(false);
		return HttpResult<IdListResult>.CreateFrom(response, result);
	}

	/// <summary>
	/// Fetches a typed JSON response from a streaming endpoint without treating the
	/// payload as mobile list metadata.
	/// </summary>
	public static async Task<HttpResult<T?>> FetchJsonResultStreamingAsync<T>(
		ImmsClient client,
		Func<HttpRequestMessage> requestFactory,
		CancellationToken ct = default)
	{
		ArgumentNullException.ThrowIfNull(client);
		ArgumentNullException.ThrowIfNull(requestFactory);

		// Each attempt of the execution policy builds a new request from the factory, since a sent
		// request message cannot be sent twice.
		return await client.HttpRequestExecutionPolicy.SendAsync(
			requestFactory,
			async (request, ct) =>
		{
			Logger.LogDebug("Streaming JSON fetch: {Method} {Uri}", request.Method, request.RequestUri);

			using var response = await SendStreamingRequestAsync(client, request, ct).ConfigureAwait(false);
			if (!response.IsSuccessStatusCode)
				throw await HttpStatusCodeException.CreateFromAsync(response, ct).ConfigureAwait(false);

			var stream = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
			await using var _ = stream.ConfigureAwait(false);

			var result = await client.DtoSerializer.Deserialize<T>(stream, ct).ConfigureAwait(false);
			return HttpResult<T?>.CreateFrom(response, result);
		},
			ct).ConfigureAwait(false);
	}

	/// <summary>
	/// Streaming downloads must use ResponseHeadersRead and should not use the shared
	/// buffered windows request executor, which reads content before returning.
	/// </summary>
	private static async Task<HttpResponseMessage> SendStreamingRequestAsync(
		ImmsClient client,
		HttpRequestMessage request,
		CancellationToken ct)
	{
		try
		{
			// ResponseHeadersRead returns once the headers arrive, so the body is read from the
			// network as it is deserialized instead of being buffered.
			return await client.HttpClient.SendAsync(
				request,
				HttpCompletionOption.ResponseHeadersRead,
				ct).ConfigureAwait(false);
		}
		catch (OperationCanceledException ex) when (!ct.IsCancellationRequested)
		{
			throw new TimeoutException(
				$"HTTP request timeout ({client.HttpClient.Timeout}) -- {request.Method} {request.RequestUri}",
				ex);
		}
	}
}
