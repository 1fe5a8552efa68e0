using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities.SplnxLoader;
using SkiaSharp;

namespace LordaLin.Imms.Renderers.RenderObjects;

using Point = LordaLin.Imms.Utilities.SplnxLoader.Point;

/// <summary>
/// Device on the drawing (i.e. polygon). Represents an assembly (eg. gauge).
/// </summary>
public sealed class AssemblyObject : RenderObjectBase, IZoomableObject
{
    private SKPath path;
    private SKRect bounds;
    private readonly SKPaint fillPaint;
    private readonly SKPaint framePaint;
    private readonly SKPaint selectedFramePaint;
    private const float ScaleFactor = 1.5f;
    private const float FillPaintTransparencyPercent = 0.5f; // 50% transparency

    private static readonly SKColor DefaultColor = SKColors.Gray;
    private readonly string displayName;

    public override RenderLayer Layer => RenderLayer.Assembly;

    public override DrawingObjectType EntityType => DrawingObjectType.Device;

    public bool HasMergedPoints { get; private set; }

    public List<Point> Points { get; private set; }

    public RedBadgeObject? RedBadgeObject { get; private set; }

    public LockedObject? LockedObject { get; private set; }

    public override bool IsSelected { get; set; }

    public override bool IsTappable => Visibility.HasFlag(RenderVisibility.Isolation);

    private readonly float defaultFrameLineWidth = Styles.StrokePaint.StrokeWidth;
    private readonly float defaultSelectedFrameLineWidth = Styles.StrokePaintSelected.StrokeWidth;

    /// <summary>
    /// Creates a new instance of <see cref="AssemblyObject"/>.
    /// </summary>
    /// <param name="deviceModel">The device model containing metadata.</param>
    /// <param name="assemblyPolygon">The polygon defining the assembly's geometry.</param>
    /// <param name="color">The color to apply to the assembly's fill paint.</param>
    /// <param name="zIndex">The rendering z-index.</param>
    /// <exception cref="ArgumentNullException">Thrown when required parameters are null.</exception>
    public AssemblyObject(DrawingDeviceModel deviceModel, AssemblyPolygon assemblyPolygon, SKColor color, int zIndex)
    {
        ArgumentNullException.ThrowIfNull(deviceModel);
        ArgumentNullException.ThrowIfNull(assemblyPolygon);
        ArgumentNullException.ThrowIfNull(assemblyPolygon.Points);

        Name = deviceModel.Name;
        displayName = deviceModel.ResolveName ?? string.Empty;
        Id = assemblyPolygon.AssemblyId;
        EntityId = deviceModel.Id;
        // The list is copied so later merges and the rectangle reduction never touch the polygon
        // model's own point list.
        Points = [.. assemblyPolygon.Points];
        ZIndex = zIndex;

        fillPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = color.WithAlpha((byte)(255 * FillPaintTransparencyPercent)) // 50% transparency
        };
        // Stroke paints are cloned because border colour and width are changed per object; editing
        // the shared style paints would recolour every assembly.
        framePaint = Styles.StrokePaint.Clone();
        selectedFramePaint = Styles.StrokePaintSelected.Clone();

        // The path must be built before the badge and lock are added, because both take their
        // position from bounds, which BuildPath sets.
        BuildPath();
        AddBadgeIfNeeded(deviceModel.OpenCaseCount);
        AddLockIfNeeded(deviceModel.IsLocked, deviceModel.HasLockedComponentsOffDrawing);
    }

    /// <summary>
    /// Converts this assembly to a <see cref="LabelObject"/> for rendering its label.
    /// </summary>
    /// <returns>A new <see cref="LabelObject"/>.</returns>
    public LabelObject ToLabelObject()
    {
        return new LabelObject(
            EntityId,
            GetBounds(),
            Id,
            displayName,
            ZIndex + LabelObject.ZOffset
        );
    }

    /// <summary>
    /// Merges the points of another assembly into the current assembly.
    /// <para>
    /// When multiple components of an assembly are split into different entities,
    /// this method is used to combine their polygon points into one unified shape.
    /// </para>
    /// </summary>
    /// <param name="pointsToMerge">The points to merge into this assembly.</param>
    /// <remarks>
    /// Call <see cref="RebuildRect"/> after merging to update the path and bounds.
    /// </remarks>
    public void MergePoints(IEnumerable<Point> pointsToMerge)
    {
        ArgumentNullException.ThrowIfNull(pointsToMerge);
        Points.AddRange(pointsToMerge);
        HasMergedPoints = true;
    }

    /// <summary>
    /// Rebuilds the rectangle path after merging with another assembly.
    /// </summary>
    /// <remarks>
    /// Call this method after <see cref="MergePoints"/> to update the shape geometry.
    /// </remarks>
    public void RebuildRect()
    {
        // Without merged points the polygon keeps its exact shape; only merged assemblies are
        // collapsed into a rectangle.
        if (!HasMergedPoints)
        {
            return;
        }

        // After reduction the path is a rectangle that encloses every merged point, so hit-testing
        // covers gaps between the merged parts.
        ReducePoints();
        BuildPath();

        // Badge and lock keep a copy of the old bounds and must be told about the new rectangle.
        LockedObject?.UpdateBounds(bounds);
        RedBadgeObject?.UpdateBounds(bounds);
    }

    /// <summary>
    /// Gets the bounding rectangle of the assembly.
    /// </summary>
    public override SKRect GetBounds() => bounds;

    /// <inheritdoc/>
    public override void Render(SKCanvas canvas, float scale, float minScale, float maxScale)
    {
        base.Render(canvas, scale, minScale, maxScale);

        // Fill is drawn first so the frame stays visible on top of the half-transparent fill.
        canvas.DrawPath(path, fillPaint);
        canvas.DrawPath(path, IsSelected ? selectedFramePaint : framePaint);
    }

    /// <summary>
    /// Determines if the specified point is inside the assembly polygon or within a margin of error around it.
    /// </summary>
    /// <param name="point">The point to check.</param>
    /// <param name="delta">The allowed offset margin for hit detection.</param>
    public override bool Contains(SKPoint point, float delta)
    {
        // The cheap bounding-box test (bounds grown by delta) rejects far points before the
        // per-edge polygon test.
        if (!base.Contains(point, delta))
        {
            return false;
        }

        return PolygonContainsWithDelta(point, delta);
    }

    /// <summary>
    /// Updates the stroke (border) color of the assembly.
    /// </summary>
    /// <param name="color">New border color.</param>
    /// <param name="alpha">Optional alpha override.</param>
    public void UpdateBorderColor(SKColor color, byte? alpha = default)
    {
        framePaint.Color = color.WithAlpha(alpha ?? 255);
        selectedFramePaint.Color = color.WithAlpha(alpha ?? 255);
    }

    /// <summary>
    /// Restores the border color to the <see cref="DefaultColor"/>.
    /// </summary>
    public void ResetBorderColor()
    {
        framePaint.Color = DefaultColor;
        selectedFramePaint.Color = DefaultColor;
    }

    /// <summary>
    /// Updates the fill color of the assembly.
    /// </summary>
    /// <param name="color">New fill color.</param>
    /// <param name="alpha">Optional alpha override.</param>
    public void UpdateColor(SKColor color, byte? alpha = default)
    {
        // Default alpha is 255 * 0.5 = 127, matching the alpha set in the constructor.
        fillPaint.Color = color.WithAlpha(alpha ?? (byte)(255 * FillPaintTransparencyPercent));
    }

    /// <summary>
    /// Updates or removes the red badge object based on issue count. If the badge already exists, updates its text; otherwise, creates a new one if needed.
    /// </summary>
    /// <param name="issueCount">Number of open cases.</param>
    public void UpdateBadge(int issueCount)
    {
        if (RedBadgeObject != null)
        {
            UpdateBadgeObject(issueCount);
        }
        else
        {
            // A count of zero with no badge leaves the badge absent.
            AddBadgeIfNeeded(issueCount);
        }
    }

    /// <summary>
    /// Updates or removes the locked object based on locking
    /// </summary>
    /// <param name="isLocked">True if assembly is locked</param>
    /// <param name="hasLockedComponents">True if there are locked components off the drawing</param>
    public void AddLockIfNeeded(bool isLocked, bool hasLockedComponents)
    {
        // A solid lock paint is used when the assembly itself is locked; the dashed paint is used
        // only for locked components off the drawing. A new lock replaces the old one and takes
        // the current bounds.
        LockedObject = isLocked || hasLockedComponents
            ? new LockedObject(EntityId, bounds, isLocked ? Styles.LockOutSolidPaint : Styles.LockOutDashedPaint)
            : null;
    }

    /// <inheritdoc/>
    protected override void UpdateObjectSize()
    {
        // On large zoom the strokes are thinner: for example a width of 3 becomes 2 with the 1.5
        // factor.
        framePaint.StrokeWidth = CurrentScale == Scale.Large ? defaultFrameLineWidth / ScaleFactor : defaultFrameLineWidth;
        selectedFramePaint.StrokeWidth = CurrentScale == Scale.Large ? defaultSelectedFrameLineWidth / ScaleFactor : defaultSelectedFrameLineWidth;
    }

    // Reduces the assembly points collection into a rectangle;
    private void ReducePoints()
    {
        // Coordinates are truncated to int, so fractional points are rounded towards zero when the
        // rectangle is formed.
        var left = int.MaxValue;
        var top = int.MaxValue;
        var right = int.MinValue;
        var bottom = int.MinValue;

        foreach (Point t in Points)
        {
            left = (int)Math.Min(left, t.X);
            top = (int)Math.Min(top, t.Y);
            right = (int)Math.Max(right, t.X);
            bottom = (int)Math.Max(bottom, t.Y);
        }

        // The corners run left-top, left-bottom, right-bottom, right-top, so BuildPath draws a
        // closed rectangle.
        Points = [
            new Point(left, top),
            new Point(left, bottom),
            new Point(right, bottom),
            new Point(right, top)
        ];
    }

    private void BuildPath()
    {
        // With no points the path stays empty and the bounds are all zero.
        path = new SKPath();

        for (var i = 0; i < Points.Count; i++)
        {
            Point point = Points[i];
            if (i == 0)
            {
                path.MoveTo(point.X, point.Y);
            }
            else
            {
                path.LineTo(point.X, point.Y);
            }
        }

        path.Close();
        bounds = path.Bounds;
    }

    private bool PolygonContainsWithDelta(SKPoint point, float delta)
    {
        if (PolygonContains(point))
        {
            return true;
        }

        // Check distance from all polygon edges
        var n = Points.Count;
        // j trails i by one and starts at the last point, so the closing edge from the last point
        // back to the first is also tested.
        for (int i = 0, j = n - 1; i < n; j = i++)
        {
            Point p1 = Points[j];
            Point p2 = Points[i];

            if (DistanceToSegment(point, new SKPoint(p1.X, p1.Y), new SKPoint(p2.X, p2.Y)) <= delta)
            {
                return true;
            }
        }

        return false;
    }

    private static float DistanceToSegment(SKPoint p, SKPoint v, SKPoint w)
    {
        var l2 = (v.X - w.X) * (v.X - w.X) + (v.Y - w.Y) * (v.Y - w.Y);
        // A zero-length edge, where two points are the same, would divide by zero, so the distance
        // to that single point is used instead.
        if (l2 == 0)
        {
            return SKPoint.Distance(p, v); // point is actually a point
        }

        // t is where the projection falls along v to w: 0 is at v, 1 is at w, and values outside
        // that range are beyond the segment ends.
        var t = ((p.X - v.X) * (w.X - v.X) + (p.Y - v.Y) * (w.Y - v.Y)) / l2;

        // Clamp t between 0 and 1, https://en.wikipedia.org/wiki/Clamping_(graphics)
        t = Math.Max(0, Math.Min(1, t));

        // Get projection point
        var projection = new SKPoint(
            v.X + t * (w.X - v.X),
            v.Y + t * (w.Y - v.Y)
        );

        return SKPoint.Distance(p, projection);
    }

    private bool PolygonContains(SKPoint point)
    {
        var i = 0;
        int j = Points.Count - 1;
        var result = false;

        for (; i < Points.Count; i++)
        {
            // Ray casting: each edge that straddles the point's Y and lies left of the point flips
            // the result, and an odd count means the point is inside. The mixed < and >= counts a
            // shared vertex only once.
            if ((Points[i].Y < point.Y && Points[j].Y >= point.Y)
                || (Points[j].Y < point.Y && Points[i].Y >= point.Y))
            {
                if (Points[i].X + ((point.Y - Points[i].Y) / (Points[j].Y - Points[i].Y))
                    * (Points[j].X - Points[i].X) < point.X)
                {
                    result = !result;
                }
            }

            j = i;
        }

        return result;
    }

    /// <summary>
    /// Adds a red badge object on assembly if there are issues (open cases) on assembly. Does nothing otherwise.
    /// </summary>
    /// <param name="issueCount">Number of issues in open cases.</param>
    private void AddBadgeIfNeeded(int issueCount)
    {
        // Any non-zero count, negative ones included, creates a badge. Only zero removes it.
        RedBadgeObject = issueCount == 0
            ? null
            : new RedBadgeObject(EntityId, bounds, issueCount.ToString());
    }

    /// <summary>
    /// Updates badge text with new issue count or removes it if the count is zero.
    /// </summary>
    /// <param name="issueCount">Number of issues.</param>
    private void UpdateBadgeObject(int issueCount)
    {
        // Unlike AddBadgeIfNeeded, this removes the badge for negative counts too.
        if (issueCount > 0)
        {
            RedBadgeObject?.SetText(issueCount.ToString());
        }
        else
        {
            RedBadgeObject = null;
        }
    }
}
