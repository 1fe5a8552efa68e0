// A stand-in for TouchTracking's TouchActionType: the phases of one touch that the drawing scene's gesture recognizer tells apart.
namespace TouchTracking;

public enum TouchActionType
{
    Entered,
    Pressed,
    Moved,
    Released,
    Cancelled,
    Exited
}
