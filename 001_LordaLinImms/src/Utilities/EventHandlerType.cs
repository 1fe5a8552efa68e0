namespace LordaLin.Imms.Utilities
{
    /// <summary>
    /// A simple marker indicating which event handler instance an event should be reference with.
    /// The Default value should be WeakEventManager.Default as specified in the <seealso cref="WeakEventManager"/> comments.
    /// The MainThread value is to explcitly call out that the weak event manager should be MainThreadWeakEventManager.Default.
    /// </summary>
    public enum EventHandlerType
    {
        /// <summary>
        /// Default is 0, so an unset value uses the default manager.
        /// </summary>
        Default,
        MainThread
    }
}
