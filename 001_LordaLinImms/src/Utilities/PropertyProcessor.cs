/*
 * Base class for processors that act on the properties of an object marked with the attribute type
 * TAttribute. Subclasses implement Process and can call GetPropertiesWithAttribute, which reflects
 * over the object's runtime type. Both members are flagged as unsafe under trimming.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Diagnostics.CodeAnalysis;
using global::System.Linq;
using global::System.Reflection;

namespace LordaLin.Imms.Utilities;

public abstract class PropertyProcessor<TAttribute>
    where TAttribute : Attribute
{
    [RequiresUnreferencedCode("Uses reflection to find properties with attributes")]
    public abstract void Process(object obj);

    [RequiresUnreferencedCode("Uses reflection to access object properties and attributes")]
    protected IEnumerable<PropertyInfo> GetPropertiesWithAttribute(object @object)
    {
        // Using the runtime type means properties declared on derived classes are included. The
        // filter is lazy and runs on enumeration.
        var type = @object.GetType();
        return type.GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(TAttribute)));
    }
}
