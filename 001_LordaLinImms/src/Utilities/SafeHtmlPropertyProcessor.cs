/*
 * Sanitizes HTML in string properties marked with SafeHtmlAttribute, through a single shared
 * processor instance. Process takes the marked properties from the base class. It sanitizes
 * readable, writable, non-blank strings and recurses into the values of non-primitive properties,
 * where again only marked properties are handled.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Ganss.Xss;

namespace LordaLin.Imms.Utilities;

[AttributeUsage(AttributeTargets.Property)]
public class SafeHtmlAttribute : Attribute
{
}

public sealed class SafeHtmlPropertyProcessor
    : PropertyProcessor<SafeHtmlAttribute>
{
    /// <summary>
    /// Lazy&lt;T&gt; in its default mode creates the single instance once, on first access to
    /// Instance, even across threads.
    /// </summary>
    private static readonly Lazy<SafeHtmlPropertyProcessor> SafeHtml
        = new(() => new SafeHtmlPropertyProcessor());

    private static readonly HtmlSanitizer Sanitizer = new();

    private SafeHtmlPropertyProcessor()
    {
    }

    public static SafeHtmlPropertyProcessor Instance => SafeHtml.Value;

    [RequiresUnreferencedCode("Uses reflection to find properties with attributes")]
    public override void Process(object obj)
    {
        ArgumentNullException.ThrowIfNull(obj, nameof(obj));

        var properties = GetPropertiesWithAttribute(obj);

        foreach (var property in properties)
        {
            if (property is null || !property.CanRead)
            {
                continue;
            }

            if (property.PropertyType == typeof(string))
            {
                ProcessStringProperty(obj, property);
            }
            else if (!property.PropertyType.IsPrimitive)
            {
                var value = property.GetValue(obj);
                if (value != null)
                {
                    Process(value);
                }
            }
        }
    }

    private static void ProcessStringProperty(
        object obj, PropertyInfo property)
    {
        // Null, whitespace-only or read-only string properties are left untouched.
        if (property.GetValue(obj) is not string value
            || string.IsNullOrWhiteSpace(value)
            || !property.CanWrite)
        {
            return;
        }

        property.SetValue(obj, Sanitizer.Sanitize(value));
    }
}
