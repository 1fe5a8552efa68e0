// A stand-in for SkiaScene's PinchEventHandler delegate.
namespace SkiaScene.TouchManipulation;

public delegate void PinchEventHandler(object sender, PinchEventArgs args);
