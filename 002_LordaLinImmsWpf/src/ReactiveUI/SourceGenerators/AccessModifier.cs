namespace ReactiveUI.SourceGenerators;

/// <summary>
/// Access modifier options.
/// </summary>
internal enum AccessModifier
{
    /// <summary>public.</summary>
    Public,

    /// <summary>protected.</summary>
    Protected,

    /// <summary>internal.</summary>
    Internal,

    /// <summary>private.</summary>
    Private,

    /// <summary>internal protected.</summary>
    InternalProtected,

    /// <summary>private protected.</summary>
    PrivateProtected,

    /// <summary>init.</summary>
    Init
}
