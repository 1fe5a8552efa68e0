// Stand-in for AForge.Video's NewFrameEventHandler delegate.
namespace AForge.Video;

public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
