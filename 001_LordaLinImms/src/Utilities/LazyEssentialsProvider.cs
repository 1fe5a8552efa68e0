namespace LordaLin.Imms.Utilities;

/// <summary>
/// Creates the provider it forwards to on first use, so <see cref="App.Essentials"/> can have a
/// default that is only built when no platform provider has replaced it.
/// </summary>
public sealed class LazyEssentialsProvider : IMauiEssentialsProvider
{
    private readonly Lazy<IMauiEssentialsProvider> provider;

    public LazyEssentialsProvider(Func<IMauiEssentialsProvider> factory)
    {
        ArgumentNullException.ThrowIfNull(factory);
        provider = new Lazy<IMauiEssentialsProvider>(factory);
    }

    public IReadOnlyDictionary<Type, object> Bindings => provider.Value.Bindings;

    public T Get<T>() => provider.Value.Get<T>();
}
