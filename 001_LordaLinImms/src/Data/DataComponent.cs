using System;

namespace LordaLin.Imms.Data;

/// <summary>
/// Represents the base class for all data components. This class is abstract and serves as a foundation for specific
/// data component implementations.
/// </summary>
/// <remarks>Derived classes should provide concrete behavior for the methods and properties defined by this
/// class. This class is intended to be extended rather than instantiated directly.</remarks>
public abstract class DataComponent : DataObject
{
}

/// <summary>
/// Indicates that the marked property is defined as a data component.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DataComponentDefinedAttribute : Attribute
{
}
