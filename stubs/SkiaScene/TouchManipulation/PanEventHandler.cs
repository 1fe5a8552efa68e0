// A stand-in for SkiaScene's PanEventHandler delegate.
namespace SkiaScene.TouchManipulation;

public delegate void PanEventHandler(object sender, PanEventArgs args);
