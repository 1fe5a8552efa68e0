/*
 * Carries trace events from emitters to pluggable outputs. The static TraceEventSink supplies the
 * ambient Current sink, Emit helpers that fill in the timestamp and source type, and factories for
 * action-based and fan-out sinks. TraceEventQueueSink hands events to a thread-pool drain,
 * TraceConsoleSink prints them, and TraceFileSink writes them to a cache file. That file holds a
 * version, a property count and key/value pairs, and then events until the end, which is the same
 * order TraceFileReader reads back.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reactive.Disposables;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Diagnostics;

public static class TraceEventSink
{
    /// <summary>
    /// Discards every event, and serves as the fallback wherever no sink is configured.
    /// </summary>
    public static readonly ITraceEventSink Null = From(_ => { });

    public static Func<ITraceEventSink> Provider { get; set; } = () => Null;

    /// <summary>
    /// The Provider is called on every access, and Null is used when Provider is null or returns
    /// null.
    /// </summary>
    public static ITraceEventSink Current => Provider?.Invoke() ?? Null;

    public static void Emit(this ITraceEventSink sink, long timestamp, TraceEventType eventType, string sourceType, string sourceId,
                            string? value = null, string? callSite = null)
    {
        sink.Emit(new(timestamp, eventType, sourceType, sourceId, value, callSite));
    }

    public static void Emit(this ITraceEventSink sink, TraceEventType eventType, string sourceType, string sourceId,
                            string? value = null, string? callSite = null)
    {
        // Timestamps are Unix milliseconds, which TraceConsoleSink converts back with
        // FromUnixTimeMilliseconds.
        sink.Emit(DateTimeOffset.Now.ToUnixTimeMilliseconds(), eventType, sourceType, sourceId, value, callSite);
    }

    public static void Emit<T>(this ITraceEventSink sink, TraceEventType eventType, string sourceId, string? value = null,
                               string? callSite = null)
    {
        // The source type is the full name of T, so events from one component type group under one
        // name.
        sink.Emit(eventType, typeof(T).FullName!, sourceId, value, callSite);
    }

    /// <summary>
    /// Emits ActivityBegin now and ActivityEnd when the returned handle is disposed, both with the
    /// same sourceId so the two can be paired. The value is sent only on the begin event. A
    /// Disposable.Create handle runs its action only on its first Dispose.
    /// </summary>
    public static IDisposable Stopwatch(this ITraceEventSink sink, string sourceId, string? value = null)
    {
        sink.Emit<System.Diagnostics.Stopwatch>(TraceEventType.ActivityBegin, sourceId, value);
        return Disposable.Create(() => sink.Emit<System.Diagnostics.Stopwatch>(TraceEventType.ActivityEnd, sourceId));
    }

    public static ITraceEventSink From(Action<TraceEvent> action) => new TraceEventSinkAction(action);

    public static ITraceEventSink From(IReadOnlyList<ITraceEventSink> list) => new TraceEventSinkList(list);

    public static ITraceEventSink From(params ITraceEventSink[] list) => new TraceEventSinkList(list);

    private sealed class TraceEventSinkAction : ITraceEventSink
    {
        private readonly Action<TraceEvent> action;

        public TraceEventSinkAction(Action<TraceEvent> action)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
        }

        public void Emit(TraceEvent @event)
        {
            this.action(@event);
        }
    }

    /// <summary>
    /// Fans each event out to the inner sinks in list order, so an exception from one sink stops
    /// delivery to the sinks after it. Dispose disposes only the members that implement
    /// IDisposable.
    /// </summary>
    private sealed class TraceEventSinkList(IReadOnlyList<ITraceEventSink> list) : ITraceEventSink, IDisposable
    {
        private readonly IReadOnlyList<ITraceEventSink> list = list ?? throw new ArgumentNullException(nameof(list));

        public void Dispose()
        {
            foreach (var sink in this.list)
            {
                (sink as IDisposable)?.Dispose();
            }
        }

        public void Emit(TraceEvent @event)
        {
            foreach (var sink in this.list)
            {
                sink.Emit(@event);
            }
        }
    }
}

/// <summary>
/// Lets Emit return without waiting for the inner sink. Events are queued, and one background drain
/// at a time passes them on in the order they were queued.
/// </summary>
internal sealed class TraceEventQueueSink : ITraceEventSink, IDisposable
{
    private readonly ITraceEventSink sink;
    private readonly ConcurrentQueue<TraceEvent> queue = new();
    private readonly SemaphoreSlim semaphore = new(1, 1);

    public TraceEventQueueSink(ITraceEventSink sink)
    {
        this.sink = sink ?? throw new ArgumentNullException(nameof(sink));
    }

    public void Dispose()
    {
        this.semaphore.Dispose();
        (this.sink as IDisposable)?.Dispose();
    }

    public void Emit(TraceEvent @event)
    {
        this.queue.Enqueue(@event);

        // Wait(0) never blocks. If another drain already holds the semaphore, this event is left
        // on the queue for that drain, and the semaphore is released once the drain task
        // completes.
        if (this.semaphore.Wait(0))
        {
            Task.Run(this.EmitQueue).ContinueWith(_ => this.semaphore.Release()).RunAndForget();
        }
    }

    private void EmitQueue()
    {
        while (this.queue.TryDequeue(out var e))
        {
            this.sink.Emit(e);
        }
    }
}

internal sealed class TraceConsoleSink : ITraceEventSink
{
    public void Emit(TraceEvent @event)
    {
        Console.WriteLine(
            $"{DateTimeOffset.FromUnixTimeMilliseconds(@event.Timestamp):yyyy-MM-dd HH:mm:ss.fff} "
            + $"[{@event.EventType}] {@event.SourceType} > {@event.SourceId}: {@event.Value}"
            + (!string.IsNullOrEmpty(@event.CallSite) ? $"\n @ {@event.CallSite}" : string.Empty));
    }
}

internal sealed class TraceFileSink : ITraceEventSink, IDisposable
{
    /// <summary>
    /// Written at the head of each file. TraceFileReader refuses files with a higher version.
    /// </summary>
    internal static readonly Version Version = new(1, 0, 0, 0);

    private readonly string path;
    private readonly IReadOnlyDictionary<string, string> properties;
    private readonly Lock gate = new();
    private BinaryWriter? writer;

    public TraceFileSink(IDeviceInfo deviceInfo, IFileSystem fileSystem)
    {
        if (deviceInfo is null)
        {
            throw new ArgumentNullException(nameof(deviceInfo));
        }

        if (fileSystem is null)
        {
            throw new ArgumentNullException(nameof(fileSystem));
        }

        this.path = Path.Combine(fileSystem.CacheDirectory, "TraceEvent.log");

        // Assembly, user, device and OS details are captured once here and written into the header
        // of each new file.
        var assemblyName = typeof(App).Assembly.GetName();
        this.properties = new Dictionary<string, string>
                          {
                              ["Assembly"] = $"{assemblyName.Name} v{assemblyName.Version}",
                              ["User"] = $"{Environment.UserName} @ {deviceInfo.Name}",
                              ["Device"] = $"{deviceInfo.Manufacturer} {deviceInfo.Model} ({deviceInfo.Idiom})",
                              ["OS"] = $"{deviceInfo.Platform} v{deviceInfo.VersionString} ({deviceInfo.DeviceType})"
                          };
    }

    /// <summary>
    /// After Dispose, the next Emit opens and truncates the file again.
    /// </summary>
    public void Dispose()
    {
        using (this.gate.EnterScope())
        {
            if (this.writer is null)
            {
                return;
            }

            this.writer.Flush();
            this.writer.Dispose();
            this.writer = null;
        }
    }

    public void Emit(TraceEvent @event)
    {
        using (this.gate.EnterScope())
        {
            if (this.writer is null)
            {
                // FileMode.Create truncates any existing file, so the header is written once each
                // time a writer is opened. FileShare.Read lets a TraceFileReader open the file
                // while it is still being written.
                this.writer = new(File.Open(this.path, FileMode.Create, FileAccess.Write, FileShare.Read));

                BinaryFormatter.WriteVersion(this.writer, Version);

                this.writer.Write(this.properties.Count);
                foreach (var (key, value) in this.properties)
                {
                    BinaryFormatter.WriteString(this.writer, key);
                    BinaryFormatter.WriteString(this.writer, value);
                }
            }

            @event.WriteTo(this.writer);
            // Flushing after every event keeps the file ending on a complete event.
            this.writer.Flush();
        }
    }
}

public sealed class TraceFileReader : IDisposable
{
    private readonly BinaryReader reader;

    public Version Version { get; }

    public IReadOnlyDictionary<string, string> Properties { get; }

    public TraceFileReader(string path)
      : this(File.OpenRead(path))
    {
    }

    public TraceFileReader(Stream stream)
    {
        if (stream is null)
        {
            throw new ArgumentNullException(nameof(stream));
        }

        this.reader = new(stream);
        this.Version = BinaryFormatter.ReadVersion(this.reader);

        if (this.Version > TraceFileSink.Version)
        {
            throw new NotSupportedException(this.Version.ToString());
        }

        var count = this.reader.ReadInt32();
        var dictionary = new Dictionary<string, string>();
        while (count-- > 0)
        {
            // If a key is repeated, the last value read for it wins.
            dictionary[BinaryFormatter.ReadString(this.reader)!] = BinaryFormatter.ReadString(this.reader)!;
        }

        this.Properties = dictionary;
    }

    public void Dispose() => this.reader?.Dispose();

    public IEnumerable<TraceEvent> ReadEvents()
    {
        // Reading continues until the position reaches Length, so the stream must report its
        // Length. A partially written trailing event surfaces as an exception from ReadFrom.
        while (this.reader.BaseStream.Position != this.reader.BaseStream.Length)
        {
            yield return TraceEvent.ReadFrom(this.reader);
        }
    }
}
