namespace ReactiveMarbles.ObservableEvents;

using System;

/// <summary>
/// Taggs Event Host to generate creation of observables for all events.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly)]
internal class GenerateStaticEventObservablesAttribute : Attribute
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GenerateStaticEventObservablesAttribute"/> class.
    /// </summary>
    /// <param name="type">The type of the event host to generate observables for.</param>
    public GenerateStaticEventObservablesAttribute(Type type) => Type = type;

    /// <summary>
    /// Gets the type of the event host to generate observables for.
    /// </summary>
    /// <value>The type.</value>
    public Type Type { get; }
}
