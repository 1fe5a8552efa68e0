// A stand-in for SkiaScene's TapEventHandler delegate.
namespace SkiaScene.TouchManipulation;

public delegate void TapEventHandler(object sender, TapEventArgs args);
