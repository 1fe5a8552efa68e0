// A stand-in for QuestPDF's DrawOnCanvas: draws straight on the SkiaSharp canvas in the space the element is given.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

public delegate void DrawOnCanvas(SKCanvas canvas, Size availableSpace);
