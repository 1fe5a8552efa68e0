/*
 * Named status color built from a hex string and compared by title and parsed color.
 */
namespace LordaLin.Imms.Models;

public sealed class TaskStatusColor(string title, string hexString)
{
    public string Title { get; } = title;
    /// <summary>
    /// Appends an alpha byte and drops a leading '#', so "#112233" parses as 0x112233FF; text that
    /// does not parse as a hex int gives 0.
    /// </summary>
    public int Color { get; } = int.TryParse((hexString + "FF").TrimStart('#'), System.Globalization.NumberStyles.HexNumber, null, out int result) ? result : 0;
    public string HexColor { get; } = hexString;

    public int? Priority { get; init; }
    public int? SubPriority { get; init; }

    private bool Equals(TaskStatusColor other)
        => Title == other.Title && Color == other.Color;

    public override bool Equals(object? obj)
        => ReferenceEquals(this, obj) || obj is TaskStatusColor other && Equals(other);

    public override int GetHashCode()
        => HashCode.Combine(Title, Color);
}
