// A stand-in for QuestPDF's Size: a width and height in points.
namespace QuestPDF.Infrastructure;

public readonly record struct Size(float Width, float Height);
