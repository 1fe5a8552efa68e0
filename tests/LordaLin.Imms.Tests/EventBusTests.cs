/*
 * Checks EventBus delivery with a dispatcher that only queues main-thread work, so each test
 * chooses when that work runs by calling RunPending. The subscriber classes log each delivery to
 * Received as a tag plus the event's id or count, which lets the asserts check which methods ran
 * and in what order. The constructor routes UnhandledException and DeadEvent into lists for the
 * tests to inspect.
 */
using System.Runtime.CompilerServices;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Tests;

public class EventBusTests
{
    /// <summary>The main thread as App.Core hands work to it: queued, run when the loop gets to it.</summary>
    private sealed class MainThreadQueue : IEventDispatcher
    {
        public Queue<Action> Pending { get; } = new();

        public void Schedule(Action action) => Pending.Enqueue(action);

        /// <summary>
        /// Actions queued while the queue drains are run too, since the loop checks Count before
        /// each one.
        /// </summary>
        public void RunPending()
        {
            while (Pending.Count > 0)
                Pending.Dequeue()();
        }
    }

    private class ScreenBase
    {
        public List<string> Received { get; } = [];

        /// <summary>
        /// Queued through the dispatcher, so this handler runs only when a test calls RunPending.
        /// </summary>
        [Subscribe(EventHandlerType.MainThread)]
        private void OnEntityDeletedOnMainThread(EntityDeletedEvent @event) => Received.Add("main " + @event.EntityId);

        [Subscribe]
        protected virtual void OnEntityDeleted(EntityDeletedEvent @event) => Received.Add("base " + @event.EntityId);
    }

    private sealed class Screen : ScreenBase
    {
        /// <summary>
        /// The tests record only "derived", never "base": the overridden method gets one delivery,
        /// and it lands here.
        /// </summary>
        [Subscribe]
        protected override void OnEntityDeleted(EntityDeletedEvent @event) => Received.Add("derived " + @event.EntityId);

        [Subscribe]
        private void OnCrashLogs(CrashLogsChangedEventArgs args) => Received.Add("crash " + args.CrashLogCount);
    }

    /// <summary>
    /// Handles only EntityDeletedEvent, so a CrashLogsChangedEventArgs finds no receiver in it.
    /// </summary>
    private sealed class Failing
    {
        [Subscribe]
        private void OnEntityDeleted(EntityDeletedEvent @event) => throw new InvalidOperationException("handler failed");
    }

    private readonly MainThreadQueue mainThread = new();
    private readonly List<Exception> unhandled = [];
    private readonly List<object> dead = [];
    private readonly EventBus bus;

    public EventBusTests()
    {
        // Built as App.Core's CreateMainEventBus builds it.
        bus = new EventBus("Default", eventDispatcher: mainThread);
        bus.UnhandledException += (_, args) => unhandled.Add((Exception)args.ExceptionObject);
        bus.DeadEvent += (_, args) => dead.Add(args.Event);
    }

    [Fact]
    public async Task Post_reaches_subscribed_methods_on_the_thread_their_handler_type_names()
    {
        var screen = new Screen();
        bus.Subscribe(screen);

        var posted = bus.Post(new EntityDeletedEvent(7));

        Assert.Equal(["derived 7"], screen.Received);
        // The post's task stays open while the main-thread delivery waits in the queue; the other
        // handler has already run.
        Assert.False(posted.IsCompleted);

        mainThread.RunPending();
        await posted;

        Assert.Equal(["derived 7", "main 7"], screen.Received);
        Assert.Empty(dead);
        Assert.Empty(unhandled);
    }

    [Fact]
    public async Task An_event_nobody_receives_is_raised_as_dead()
    {
        bus.Subscribe(new Failing());
        var unheard = new CrashLogsChangedEventArgs(1);

        // Failing's handler takes another event type, so this post reaches nobody and goes to
        // DeadEvent.
        await bus.Post(unheard);

        Assert.Equal([unheard], dead);
    }

    [Fact]
    public async Task A_throwing_handler_is_reported_and_the_others_still_run()
    {
        var screen = new Screen();
        bus.Subscribe(new Failing());
        bus.Subscribe(screen);

        await bus.Post(new CrashLogsChangedEventArgs(2));
        var posted = bus.Post(new EntityDeletedEvent(5));
        mainThread.RunPending();
        await posted;

        // The throw reaches UnhandledException once, while Screen still gets every delivery.
        var exception = Assert.Single(unhandled);
        Assert.Equal("handler failed", exception.Message);
        Assert.Equal(["crash 2", "derived 5", "main 5"], screen.Received);
    }

    [Fact]
    public async Task A_subscriber_that_left_gets_nothing_more()
    {
        var disposed = new Screen();
        var unsubscribed = new Screen();
        var handle = bus.Subscribe(disposed);
        bus.Subscribe(unsubscribed);
        var received = new List<long>();
        var handlerHandle = bus.Subscribe<EntityDeletedEvent>(e => received.Add(e.EntityId));

        // Main-thread deliveries already queued are dropped when the subscriber leaves first.
        var posted = bus.Post(new EntityDeletedEvent(1));
        handle.Dispose();
        bus.Unsubscribe(unsubscribed);
        handlerHandle.Dispose();
        mainThread.RunPending();
        await posted;

        // With every subscriber gone, this post reaches nobody and becomes the first dead event.
        await bus.Post(new EntityDeletedEvent(2));
        mainThread.RunPending();

        Assert.Equal(["derived 1"], disposed.Received);
        Assert.Equal(["derived 1"], unsubscribed.Received);
        Assert.Equal([1L], received);
        Assert.Single(dead);

        // The Screen is referenced only by the bus; after collection, post 3 finds no live
        // subscriber and becomes the second dead event.
        SubscribeAndForget();
        GC.Collect();
        GC.WaitForPendingFinalizers();

        await bus.Post(new EntityDeletedEvent(3));
        Assert.Equal(2, dead.Count);
    }

    /// <summary>
    /// Kept out of line so no reference to the new Screen stays in the calling frame before
    /// GC.Collect.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SubscribeAndForget() => bus.Subscribe(new Screen());
}
