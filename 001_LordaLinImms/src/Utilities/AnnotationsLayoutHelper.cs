namespace LordaLin.Imms.Utilities;

/// <summary>
/// Helper for the layout positioning annotations over a <b>scene</b> or
/// image using <see cref="SkiaScene.Scene" />.
/// </summary>
public sealed class AnnotationsLayoutHelper
{
    /// <summary>
    /// The PDF spacing constant.
    /// </summary>
    private const float Spacing = 10f;

    /// <summary>
    /// The PDF height with spacing constant.
    /// </summary>
    private const float HeightWithSpacing = AnnotationHeight + Spacing;

    /// <summary>
    /// The width with spacing constant.
    /// </summary>
    private const float WidthWithSpacing = AnnotationWidth + Spacing;

    /// <summary>
    /// The top safe area constant.
    /// </summary>
    private const float TopSafeArea = 30f;

    /// <summary>
    /// The bottom safe area constant.
    /// </summary>
    private const float BottomSafeArea = 60f;

    /// <summary>
    /// The invert value for the y offset starting to render at the top,
    /// otherwise the bottom.
    /// </summary>
    readonly bool invertY;

    /// <summary>
    /// The scene image page width.
    /// </summary>
    readonly float pWidth;

    /// <summary>
    /// The scene image page height.
    /// </summary>
    readonly float pHeight;

    /// <summary>
    /// OC of the first index on the y-axis.
    /// </summary>
    readonly float initialOriginY;

    /// <summary>
    /// OC of the point on the x-axis.
    /// </summary>
    float originX;

    /// <summary>
    /// OC of the point on the y-axis.
    /// </summary>
    float originY;

    /// <summary>
    /// The constant annotation width used for spacing..
    /// </summary>
    public const float AnnotationWidth = 150f;

    /// <summary>
    /// The constant annotation height used for spacing..
    /// </summary>
    public const float AnnotationHeight = 40f;

    /// <summary>
    /// Initializes a new instance of the <see cref="AnnotationsLayoutHelper" />
    /// class.
    /// </summary>
    /// <param name="pageHeight">Height of the page.</param>
    /// <param name="pageWidth">Width of the page.</param>
    /// <param name="invertY">
    /// OPTIONALLY set<c>true</c> to start at the top of the page, by default
    /// it starts at the bottom.
    /// </param>
    public AnnotationsLayoutHelper(float pageHeight,
        float pageWidth,
        bool invertY = false)
    {
        // Layout starts at x 0; by default the first row sits above the bottom safe area, e.g.
        // page height 800 gives y 800 − 40 − 60 = 700.
        pWidth = pageWidth;
        pHeight = pageHeight;
        originY = invertY ? TopSafeArea : pageHeight - AnnotationHeight - BottomSafeArea;
        initialOriginY = originY;
        this.invertY = invertY;
    }

    /// <summary>
    /// Gets the current point of <see cref="pWidth" /> and <see cref="pHeight" />.
    /// </summary>
    /// <returns>
    /// The current <see cref="originX" /> and <see cref="originY" /> points.
    /// </returns>
    /// <remarks>
    /// Does not advance to the <see cref="NextPoint" /> position.
    /// </remarks>
    public (float, float) GetCurrentPoint() => (originX, originY);

    /// <summary>
    /// Advances layout helper to the next point.
    /// </summary>
    /// <remarks>
    /// <see cref="GetCurrentPoint" /> is not incremented automatically and you
    /// should call this method to advance the next point.
    /// </remarks>
    public void NextPoint()
    {
        // Wraps to a new row when another label would reach the page width, e.g. width 500 fits x
        // 0, 160, 320 then wraps.
        if (originX + WidthWithSpacing + AnnotationWidth >= pWidth)
        {
            originX = 0;

            // When the next row would leave the usable area, layout returns to the first row and
            // later labels overlap earlier ones.
            if (invertY && originY + HeightWithSpacing > pHeight - BottomSafeArea
                || !invertY && originY - HeightWithSpacing < 0f)
            {
                originY = initialOriginY;

                return;
            }

            // Top-down layout moves rows down by 50; bottom-up layout moves them up by 50.
            if (invertY)
                originY += HeightWithSpacing;
            else
                originY -= HeightWithSpacing;

            return;
        }

        // Each label step is its width 150 plus spacing 10.
        originX += WidthWithSpacing;
    }
}
