/*
 * Builds a type's name from its full name, optionally followed by a comma and the assembly's
 * simple name, with no version or culture.
 */
namespace LordaLin.Imms.Utilities;

public static class TypeExtensions
{
    public static string GetFullName(this Type type, bool withAssemblyName = true)
    {
        _ = type != null ? true : throw new ArgumentNullException(nameof(type));

        return withAssemblyName
                   ? type.FullName + "," + type.Assembly.GetName().Name
                   : type.FullName;
    }
}
