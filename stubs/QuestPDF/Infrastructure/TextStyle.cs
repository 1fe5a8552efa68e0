// A stand-in for QuestPDF's TextStyle: font size, colour, weight, line height and background, each unset until given, so styles layer over the defaults.
namespace QuestPDF.Infrastructure;

public sealed record TextStyle
{
    public static TextStyle Default { get; } = new();

    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal string? Background { get; init; }
    internal float? Height { get; init; }
    internal int? Weight { get; init; }

    public TextStyle FontSize(float value) => this with { Size = value };
    public TextStyle FontColor(string value) => this with { Color = value };
    public TextStyle BackgroundColor(string value) => this with { Background = value };
    public TextStyle LineHeight(float value) => this with { Height = value };
    public TextStyle Medium() => this with { Weight = 500 };
    public TextStyle SemiBold() => this with { Weight = 600 };
    public TextStyle Bold() => this with { Weight = 700 };
    public TextStyle ExtraBold() => this with { Weight = 800 };
    public TextStyle Black() => this with { Weight = 900 };

    /// <summary>This style's values, with the ones it leaves unset taken from <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Background = Background ?? parent.Background,
        Height = Height ?? parent.Height,
        Weight = Weight ?? parent.Weight
    };
}
