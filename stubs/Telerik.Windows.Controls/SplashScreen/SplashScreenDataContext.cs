// Stand-in for Telerik's SplashScreenDataContext: what the splash screen shows.
using System.Windows;
using System.Windows.Media;

namespace Telerik.Windows.Controls.SplashScreen;

/// <summary>
/// Plain properties without change notification, unlike Telerik's bindable data context, so set
/// them before Show.
/// </summary>
public class SplashScreenDataContext
{
    public object? Content { get; set; }

    public object? Footer { get; set; }

    public string? ImagePath { get; set; }

    public Stretch ImageStretch { get; set; } = Stretch.Uniform;

    public double ImageWidth { get; set; } = double.NaN;

    public double ImageHeight { get; set; } = double.NaN;

    public HorizontalAlignment HorizontalContentAlignment { get; set; } = HorizontalAlignment.Center;

    public bool IsProgressBarVisible { get; set; }

    public bool IsIndeterminate { get; set; }
}
