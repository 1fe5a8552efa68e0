namespace LordaLin.Imms.Utilities;

/// <summary>
/// How the platform's essentials (device info, file system, preferences, share, browser, ...)
/// reach the core: <see cref="App.Essentials"/> holds the platform's provider, and every binding
/// is also registered as a singleton service.
/// </summary>
public interface IMauiEssentialsProvider
{
    /// <summary>Every essential service by the interface it is asked for.</summary>
    IReadOnlyDictionary<Type, object> Bindings { get; }

    /// <summary>The implementation bound to <typeparamref name="T"/>.</summary>
    T Get<T>();
}
