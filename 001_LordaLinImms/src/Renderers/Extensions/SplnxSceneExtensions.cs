/*
 * Adds scene helpers for zooming onto an object, writing a rendered snapshot to an image file and
 * working out the visible viewport. ZoomToObject picks a zoom level and hands it to the scene's
 * animated zoom. SnapshotToFile checks its arguments, renders into a bitmap of the requested size
 * and encodes that bitmap to the file. GetCurrentViewport converts the canvas size into scene
 * units by using the scene's scale and center.
 */
using SkiaSharp;
using System;
using System.IO;

namespace LordaLin.Imms.Renderers.Extensions;

public static class SplnxSceneExtensions {
	private const float
		SizeExpander = 100f;

	public static void ZoomToObject(this ISplnxScene scene, SKPoint zoomInPoint, SKSize objectSize, SKSize sizeToFit, Action onSurfaceChanged) {
		// Each side gets 100 extra units so the object keeps a margin after zooming.
		var size = new SKSize(objectSize.Width + SizeExpander, objectSize.Height + SizeExpander);
		
		// The zoom starts at half the maximum scale and only shrinks if the padded object would
		// overflow. For example, MaxScale 4 gives zoom 2; a padded width of 300 fitted into 500
		// gives 600 > 500, so zoom drops by 100/300 to about 1.667. The height check then uses
		// this reduced zoom.
		var zoom = scene.MaxScale / 2;
		if (size.Width * zoom > sizeToFit.Width) {
			zoom -= (size.Width * zoom - sizeToFit.Width) / size.Width;
		}

		if (size.Height * zoom > sizeToFit.Height) {
			zoom -= (size.Height * zoom - sizeToFit.Height) / size.Height;
		}

		scene.ZoomAnimated(zoomInPoint, zoom, onSurfaceChanged);
	}
	
	public static void SnapshotToFile(
		this ISplnxScene scene,
		int sourceWidth,
		int sourceHeight,
		int desiredWidth,
		int desiredHeight,
		string filePath,
		SKEncodedImageFormat imageFormat = SKEncodedImageFormat.Png,
		int quality = 100
	) {
		ArgumentNullException.ThrowIfNull(scene);
		ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

		if (sourceWidth <= 0) {
			throw new ArgumentOutOfRangeException(nameof(sourceWidth));
		}

		if (sourceHeight <= 0) {
			throw new ArgumentOutOfRangeException(nameof(sourceHeight));
		}

		if (desiredWidth <= 0) {
			throw new ArgumentOutOfRangeException(nameof(desiredWidth));
		}

		if (desiredHeight <= 0) {
			throw new ArgumentOutOfRangeException(nameof(desiredHeight));
		}

		// A file name with no directory part skips folder creation.
		var outputDirectory = Path.GetDirectoryName(filePath);
		if (!string.IsNullOrWhiteSpace(outputDirectory)) {
			Directory.CreateDirectory(outputDirectory);
		}

		using var orientedBitmap = new SKBitmap(desiredWidth, desiredHeight, isOpaque: false);
		using var orientedCanvas = new SKCanvas(orientedBitmap);
		// The X and Y scales are separate, so unequal aspect ratios stretch the image. For
		// example, a 1000×500 source rendered to 500×500 gives scaleX 0.5 and scaleY 1.
		var scaleX = desiredWidth / (float)sourceWidth;
		var scaleY = desiredHeight / (float)sourceHeight;
		orientedCanvas.Scale(scaleX, scaleY);
		scene.RenderSnapshot(orientedCanvas);
		using var pixmap = orientedBitmap.PeekPixels();
		// FileMode.Create replaces an existing file. If encoding then fails, the file has already
		// been created or truncated before the exception is thrown.
		using var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
		using var managedStream = new SKManagedWStream(fileStream);
		if (!pixmap.Encode(managedStream, imageFormat, quality)) {
			throw new InvalidOperationException($"Failed to encode snapshot to {filePath}.");
		}
	}

	public static SKRect GetCurrentViewport(this ISplnxScene scene, SKSize canvasSize) {
		var rect = default(SKRect);
		// The viewport size is the canvas size divided by the scene scale; a scale of 2 and a
		// canvas width of 800 give a width of 400.
		var sceneScale = 1 / scene.GetScale();
		var viewportWidth = canvasSize.Width * sceneScale;
		var viewportHeight = canvasSize.Height * sceneScale;
		var sceneCenter = scene.GetCenter();
		var viewportCenterX = sceneCenter.X;
		var viewportCenterY = sceneCenter.Y;
		var viewportRightHalf = viewportCenterX + viewportWidth / 2;
		var viewportBottomHalf = viewportCenterY + viewportHeight / 2;

		// A viewport near the origin is clipped to start at 0. With width 400 and center X 150,
		// the right edge is 350 ≤ 400, so the rect spans 0 to 350. With center X 500, the right
		// edge is 700, so it spans 300 to 700.
		if (viewportRightHalf <= viewportWidth) {
			rect.Left = 0;
			rect.Right = viewportRightHalf;
		} else {
			var viewportLeftHalf = viewportCenterX - viewportWidth / 2;
			rect.Left = viewportLeftHalf;
			rect.Right = viewportLeftHalf + viewportWidth;
		}
		
		if (viewportBottomHalf <= viewportHeight) {
			rect.Top = 0;
			rect.Bottom = viewportBottomHalf;
		} else {
			var viewportTopHalf = viewportCenterY - viewportHeight / 2;
			rect.Top = viewportTopHalf;
			rect.Bottom = viewportTopHalf + viewportHeight;
		}

		return rect;
	}
}
