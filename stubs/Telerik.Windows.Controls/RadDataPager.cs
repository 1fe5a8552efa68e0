// Stand-in for Telerik's RadDataPager: pages a collection view (moves its current item) with previous/next buttons;
// PagedSource holds the current page's items.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Telerik.Windows.Controls;

public class RadDataPager : Control
{
    public static readonly DependencyProperty PageIndexProperty =
        DependencyProperty.Register(nameof(PageIndex), typeof(int), typeof(RadDataPager),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadDataPager)d).OnPageIndexChanged((int)e.OldValue, (int)e.NewValue)));

    private static readonly DependencyPropertyKey PagedSourcePropertyKey =
        DependencyProperty.RegisterReadOnly(nameof(PagedSource), typeof(IEnumerable), typeof(RadDataPager), new PropertyMetadata(null));

    public static readonly DependencyProperty PagedSourceProperty = PagedSourcePropertyKey.DependencyProperty;

    private readonly StackPanel panel = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center };
    private IEnumerable? source;
    private int pageSize = 1;

    public RadDataPager()
    {
        var previous = new Button { Content = "<", MinWidth = 32 };
        var next = new Button { Content = ">", MinWidth = 32 };
        previous.Click += (_, _) => MoveToPage(PageIndex - 1);
        next.Click += (_, _) => MoveToPage(PageIndex + 1);
        panel.Children.Add(previous);
        panel.Children.Add(next);
        AddVisualChild(panel);
    }

    public event EventHandler<PageIndexChangedEventArgs>? PageIndexChanged;

    /// <summary>
    /// Source and PageSize are plain properties here, so they cannot be bound or styled. Telerik's
    /// RadDataPager makes both dependency properties.
    /// </summary>
    public IEnumerable? Source
    {
        get => source;
        set
        {
            source = value;
            PageIndex = PageCount > 0 ? Math.Clamp(PageIndex, 0, PageCount - 1) : -1;
            UpdatePagedSource();
        }
    }

    public int PageSize
    {
        get => pageSize;
        set
        {
            pageSize = value;
            UpdatePagedSource();
        }
    }

    /// <summary>The items of Source on the current page (all of them when PageSize is 0 or less).</summary>
    public IEnumerable? PagedSource => (IEnumerable?)GetValue(PagedSourceProperty);

    public int PageIndex
    {
        get => (int)GetValue(PageIndexProperty);
        set => SetValue(PageIndexProperty, value);
    }

    public int ItemCount => source?.Cast<object>().Count() ?? 0;

    public int PageCount => PageSize <= 0 ? (ItemCount > 0 ? 1 : 0) : (ItemCount + PageSize - 1) / PageSize;

    public bool MoveToPage(int pageIndex)
    {
        if (pageIndex < 0 || pageIndex >= PageCount)
            return false;
        PageIndex = pageIndex;
        return true;
    }

    protected override int VisualChildrenCount => 1;

    protected override System.Windows.Media.Visual GetVisualChild(int index) => panel;

    protected override Size MeasureOverride(Size constraint)
    {
        panel.Measure(constraint);
        return panel.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        panel.Arrange(new Rect(arrangeBounds));
        return arrangeBounds;
    }

    private void OnPageIndexChanged(int oldIndex, int newIndex)
    {
        if (source is ICollectionView view && newIndex >= 0)
            view.MoveCurrentToPosition(newIndex * Math.Max(PageSize, 1));
        UpdatePagedSource();
        PageIndexChanged?.Invoke(this, new PageIndexChangedEventArgs(oldIndex, newIndex));
    }

    private void UpdatePagedSource()
    {
        var items = source?.Cast<object>() ?? Enumerable.Empty<object>();
        if (PageSize > 0)
            items = items.Skip(Math.Max(PageIndex, 0) * PageSize).Take(PageSize);
        SetValue(PagedSourcePropertyKey, items.ToArray());
    }
}
