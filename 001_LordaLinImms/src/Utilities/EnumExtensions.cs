using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.Serialization;
using LordaLin.Imms.ViewModels;

namespace LordaLin.Imms.Utilities;

/// <summary>
///     Defines extensions methods for <see cref="Enum" />
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// Keyed by the boxed Enum, so values of different enum types that share the same number stay
    /// separate entries.
    /// </summary>
    private static readonly ConcurrentDictionary<Enum, string?> EnumMemberAttributeValueCache = new();

    /// <summary>
    ///     Shared per-<typeparamref name="TEnum" /> cache for the enum member attribute value of enum values.
    /// </summary>
    private static class EnumMemberCache<TEnum> where TEnum : struct, Enum
    {
        /// <summary>
        ///     Cache of generic enum values to their cached <see cref="EnumMemberAttribute.Value" />.
        /// </summary>
        public static readonly ConcurrentDictionary<TEnum, string?> Values = [];
    }

    /// <summary>
    ///     Gets the custom attribute data for the specified enum value.
    /// </summary>
    /// <typeparam name="TAttribute">The type of attribute to get.</typeparam>
    /// <param name="value">Enum value to get the attribute from.</param>
    /// <returns>The specified attribute if it exists otherwise <see langword="null" />.</returns>
    /// <remarks>
    ///     This overload calls <see cref="MemberInfo.GetCustomAttributes(Type,bool)" />, which is not compatible with
    ///     trimming and can fail when reflection metadata has been removed.
    /// </remarks>
    [RequiresUnreferencedCode("Uses reflection to access enum member attributes")]
    public static TAttribute? GetAttribute<TAttribute>(this Enum value)
        where TAttribute : Attribute
    {
        // Single() throws for combined flag values or undefined numbers, because ToString does not
        // yield exactly one member name for them.
        var attributes = value.GetType()
            .GetMember(value.ToString())
            .Single()
            .GetCustomAttributes(typeof(TAttribute), false);
        // Inherited attributes are not searched, and only the first match is returned when several
        // are present.
        return (TAttribute?)attributes.FirstOrDefault();
    }

    /// <summary>
    ///     Gets the <see cref="EnumMemberAttribute" /> for the specified enum value.
    /// </summary>
    /// <param name="value">The enum value to get the attribute value from.</param>
    /// <returns>
    ///     The <see cref="EnumMemberAttribute" /> if it exists otherwise <see langword="null" />.
    /// </returns>
    /// <remarks>
    ///     Uses <see cref="MemberInfo.GetCustomAttributes(Type,bool)" />, which is not compatible with trimming and can fail
    ///     when reflection metadata has been removed.
    /// </remarks>
    [RequiresUnreferencedCode("Uses reflection to access enum member attributes")]
    public static EnumMemberAttribute? GetEnumMemberAttribute(this Enum value)
    {
        return value.GetAttribute<EnumMemberAttribute>();
    }

    /// <summary>
    ///     Gets the string associated with the <see cref="EnumMemberAttribute" />
    /// </summary>
    /// <param name="value">The enum value to get the attribute value from.</param>
    /// <returns>
    ///     The <see cref="EnumMemberAttribute.Value" /> if it exists otherwise <see langword="null" />.
    /// </returns>
    /// <remarks>
    ///     The value is cached per enum value.
    /// </remarks>
    [RequiresUnreferencedCode("Uses reflection to access enum member attributes")]
    public static string? GetEnumMemberAttributeValue(this Enum value)
    {
        // A null result is also cached, so an enum value without the attribute is not looked up
        // again. With concurrent callers, the factory may run more than once.
        return EnumMemberAttributeValueCache.GetOrAdd(value, static it => it.GetEnumMemberAttribute()?.Value);
    }

    /// <summary>
    ///     Gets the string associated with the <see cref="EnumMemberAttribute" />
    /// </summary>
    /// <typeparam name="TEnum">The Enum type to get the attribute from.</typeparam>
    /// <param name="value">The enum value to get the attribute value from.</param>
    /// <returns>
    ///     The <see cref="EnumMemberAttribute.Value" /> if it exists otherwise <see langword="null" />.
    /// </returns>
    /// <remarks>
    ///     The value is cached per enum type and value.
    /// </remarks>
    [RequiresUnreferencedCode("Uses reflection to access enum member attributes")]
    public static string? GetEnumMemberAttributeValue<TEnum>(this TEnum value)
        where TEnum : struct, Enum
    {
        // This generic overload keeps its own per-type cache, so the value avoids boxing on lookup
        // and is not shared with the non-generic cache.
        return EnumMemberCache<TEnum>.Values.GetOrAdd(value, static it => ((Enum)it).GetEnumMemberAttribute()?.Value);
    }

    /// <summary>
    ///     Maps a <see cref="MainViewSideBarWidth" /> to a standard sidebar width, which is either <see cref="MainViewSideBarWidth.Wide" />
    ///     or <see cref="MainViewSideBarWidth.Normal" />.
    /// </summary>
    /// <param name="width">The width to map.</param>
    /// <returns>
    ///     <see cref="MainViewSideBarWidth.Wide" /> when <paramref name="width" /> is
    ///     <see cref="MainViewSideBarWidth.Wide" />; otherwise, <see cref="MainViewSideBarWidth.Normal" />.
    /// </returns>
    public static MainViewSideBarWidth StandardSideBar(this MainViewSideBarWidth width)
    {
        // Any width other than Wide, including values added later, maps to Normal.
        return width == MainViewSideBarWidth.Wide
            ? MainViewSideBarWidth.Wide
            : MainViewSideBarWidth.Normal;
    }
}
