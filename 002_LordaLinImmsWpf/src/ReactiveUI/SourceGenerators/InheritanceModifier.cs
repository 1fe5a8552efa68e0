namespace ReactiveUI.SourceGenerators;

/// <summary>
/// None, Virtual or Override or New modifier options.
/// </summary>
internal enum InheritanceModifier
{
    /// <summary>None.</summary>
    None,

    /// <summary>Virtual.</summary>
    Virtual,

    /// <summary>Override.</summary>
    Override,

    /// <summary>New.</summary>
    New
}
