/*
 * Holds an immutable region name and abbreviation, with value equality on both strings.
 */
using System;

namespace LordaLin.Imms.Client.Utilities;

public sealed class InternationalRegionEntry
{
    public InternationalRegionEntry(string name, string abbreviated)
    {
        // Null, empty and whitespace input all throw ArgumentNullException. Name is checked first,
        // so if both arguments are bad only name is reported.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        Name = name;
        if (string.IsNullOrWhiteSpace(abbreviated))
        {
            throw new ArgumentNullException(nameof(abbreviated));
        }

        Abbreviated = abbreviated;
    }

    public string Name { get; }

    public string Abbreviated { get; }

    private bool Equals(InternationalRegionEntry other)
    {
        return Name == other.Name && Abbreviated == other.Abbreviated;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        // The is-pattern rejects null and other types, so the private Equals never gets a null.
        return obj is InternationalRegionEntry other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, Abbreviated);
    }

    /// <summary>
    /// One shared instance, created once when the type initializes.
    /// </summary>
    public static InternationalRegionEntry Unknown { get; } = new(AppResources.Unknown, AppResources.Unknown);
}
