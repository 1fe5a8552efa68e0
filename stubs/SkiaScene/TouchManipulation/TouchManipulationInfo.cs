// A stand-in for SkiaScene's TouchManipulationInfo: the last two positions of one tracked touch and how often it moved.
using SkiaSharp;

namespace SkiaScene.TouchManipulation;

public class TouchManipulationInfo
{
    public SKPoint PreviousPoint { get; set; }
    public SKPoint NewPoint { get; set; }
    public int MoveCounter { get; set; }
}
