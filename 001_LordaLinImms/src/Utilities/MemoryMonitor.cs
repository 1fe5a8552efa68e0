/*
 * Tracks low-memory signals and re-raises them as a .NET event. The monitor registers with the
 * event bus in its constructor and unregisters in Dispose. Each LowMemoryEvent it handles records
 * the current time and fires LowMemory. WasLowOnMemoryRecently reports whether that time falls
 * within the expiration window, which is 60 seconds unless another is passed. RaiseLowMemoryEvent
 * calls the same handler directly rather than publishing on the bus.
 */
using System.Reactive.Disposables;

namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// 低内存信息订阅器。
    /// </summary>
    public interface IMemoryMonitor
    {
        /// <summary>
        /// 低内存事件。
        /// </summary>
        event EventHandler<Models.LowMemoryEvent> LowMemory;

        /// <summary>
        /// 近来是否内存紧张。
        /// </summary>
        bool WasLowOnMemoryRecently { get; }

        /// <summary>
        /// 手工发送低内存事件。
        /// </summary>
        void RaiseLowMemoryEvent();

        /// <summary>
        /// 以指定的处理器订阅低内存事件，返回值是可用于取消订阅的对象。
        /// </summary>
        /// <param name="handler">事件处理器。</param>
        public IDisposable OnLowMemory(EventHandler<Models.LowMemoryEvent> handler)
        {
            // A null handler throws before anything is attached.
            LowMemory += handler ?? throw new ArgumentNullException(nameof(handler));

            // Disposing the returned object removes exactly the handler added here.
            return Disposable.Create(() => LowMemory -= handler);
        }
    }

    /// <summary>
    /// 低内存信息订阅器的实现。
    /// </summary>
    public sealed class MemoryMonitor : IMemoryMonitor, IDisposable
    {
        static readonly Models.LowMemoryEvent DefaultLowMemoryEvent = new Models.LowMemoryEvent();
        /// <summary>
        /// With this default window, an event at time t leaves WasLowOnMemoryRecently true at t+45s
        /// and false from t+60s on, because the comparison is strict.
        /// </summary>
        static readonly TimeSpan LowMemoryExpirationDefault = TimeSpan.FromSeconds(60);
        readonly TimeSpan lowMemoryExpiration;
        readonly IEventBus eventBus;

        /// <summary>
        /// Stays default until the first event, and WasLowOnMemoryRecently reads default as never
        /// low.
        /// </summary>
        DateTimeOffset recentLowMemoryTimeStamp;

        /// <inheritdoc />
        public event EventHandler<Models.LowMemoryEvent> LowMemory;

        /// <inheritdoc />
        public bool WasLowOnMemoryRecently => recentLowMemoryTimeStamp != default
            && DateTimeOffset.Now - recentLowMemoryTimeStamp < lowMemoryExpiration;

        /// <inheritdoc />
        public void RaiseLowMemoryEvent()
        {
            OnLowMemory(DefaultLowMemoryEvent);
        }

        /// <summary>
        /// 构造 <see cref="MemoryMonitor"/> 类型的实例。
        /// </summary>
        /// <param name="eventBus">应用监控总线。</param>
        public MemoryMonitor(IEventBus eventBus) : this(eventBus, LowMemoryExpirationDefault)
        {
        }

        /// <summary>
        /// 用指定的低内存事件过期时间构造 <see cref="MemoryMonitor"/> 类型的实例。
        /// </summary>
        /// <param name="eventBus">应用监控总线。</param>
        /// <param name="lowMemoryExpiration">低内存事件过期时间。</param>
        public MemoryMonitor(IEventBus eventBus, TimeSpan lowMemoryExpiration)
        {
            this.eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            this.lowMemoryExpiration = lowMemoryExpiration;

            this.eventBus.Subscribe(this);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            eventBus.Unsubscribe(this);
        }

        [Subscribe]
        private void OnLowMemory(Models.LowMemoryEvent args)
        {
            // The time is recorded before handlers run, so a handler that queries
            // WasLowOnMemoryRecently already sees true.
            recentLowMemoryTimeStamp = DateTimeOffset.Now;
            LowMemory?.Invoke(this, args);
        }
    }
}
