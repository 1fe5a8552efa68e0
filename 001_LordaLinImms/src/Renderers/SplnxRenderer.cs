/*
 * Draws one scene frame: it clears the canvas, draws an optional background image at the origin,
 * then draws each render object that reports CanRender, in collection order so that later objects
 * land on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaLin.Imms.Renderers.RenderObjects;
using SkiaSharp;
using SkiaScene;

namespace LordaLin.Imms.Renderers
{
    public class SplnxRenderer : ISKSceneRenderer
    {
        public SplnxRenderer(SKImage background, IReadOnlyCollection<RenderObjectBase> renderObjects)
        {
            this.background = background;
            // The background may be null and is then skipped; the object collection must not be
            // null.
            this.renderObjects = renderObjects ?? throw new ArgumentNullException(nameof(renderObjects));
        }

        public bool ShouldInvertColors { get; set; }

        private SKImage background;
        private IReadOnlyCollection<RenderObjectBase> renderObjects;
        /// <summary>
        /// These limits can be written from outside but not read; they go to every render object
        /// together with the current scale.
        /// </summary>
        public float MinSceneScale { private get; set; }
        public float MaxSceneScale { private get; set; }

        public void UpdateRenderObjects(IReadOnlyCollection<RenderObjectBase> newRenderObjects)
        {
            renderObjects = newRenderObjects ?? throw new ArgumentNullException(nameof(newRenderObjects));
        }

        public void UpdateBackground(SKImage newBackground)
        {
            background = newBackground;
        }

        public void Render(SKCanvas canvas, float angleInRadians, SKPoint center, float scale)
        {
            canvas.Clear();

            if (background != null)
            {
                // The paint is chosen per frame, so toggling ShouldInvertColors takes effect on
                // the next render.
                canvas.DrawImage(background, 0f, 0f, paint: ShouldInvertColors ? Styles.BitmapInvertedPaint : Styles.BitmapPaint);
            }

			var renderObjectsCopy = renderObjects.Where(it => it.CanRender);
			foreach (var renderObject in renderObjectsCopy)
            {
                renderObject.Render(canvas, scale, MinSceneScale, MaxSceneScale);
            }
        }
    }
}
