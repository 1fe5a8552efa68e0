// A stand-in for QuestPDF's ImageDescriptor: how an image fills its box (the stand-in always fits it inside, keeping its aspect ratio).
namespace QuestPDF.Fluent;

public class ImageDescriptor
{
    public ImageDescriptor FitArea() => this;
}
