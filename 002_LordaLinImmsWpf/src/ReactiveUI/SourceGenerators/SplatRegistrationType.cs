namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Registration types for Splat services.
/// </summary>
internal enum SplatRegistrationType
{
    /// <summary>
    /// No registration type.
    /// </summary>
    None,

    /// <summary>
    /// Lazy singleton registration type.
    /// </summary>
    LazySingleton,

    /// <summary>
    /// Constant registration type.
    /// </summary>
    Constant,

    /// <summary>
    /// Per request registration type.
    /// </summary>
    PerRequest
}
