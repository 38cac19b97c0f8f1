/*
 * Renders WPF brushes and images into an offscreen 96-DPI Pbgra32 bitmap and returns it as a GDI
 * bitmap handle. The static Capture does this in one call. An instance keeps one open
 * DrawingContext so callers can layer several draws, and ToHBitmap then closes it and renders. The
 * pixels pass through a BMP-encoded memory stream into a System.Drawing Bitmap to reach
 * GetHbitmap.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace BulletinBoard
{
  internal class WpfCapture
  {
    private DrawingVisual drawingVisual;
    private DrawingContext drawingContext;
    /// <summary>
    /// Covers the whole target, so DrawRectangle and the one-argument DrawImage fill every pixel.
    /// </summary>
    private Rect rect;
    private int width;
    private int height;

    public static IntPtr Capture(ImageSource imageSource, Brush backgroundBrush, int width, int height)
    {
      DrawingVisual drawingVisual = new DrawingVisual();
      DrawingContext drawingContext = drawingVisual.RenderOpen();
      Rect rect = new Rect(0.0, 0.0, (double) width, (double) height);
      // The background is drawn first so the image paints over it and any transparent areas show
      // the brush.
      drawingContext.DrawRectangle(backgroundBrush, (Pen) null, rect);
      drawingContext.DrawImage(imageSource, rect);
      drawingContext.Close();
      RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32);
      renderTargetBitmap.Render((Visual) drawingVisual);
      BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
      bmpBitmapEncoder.Frames.Add(BitmapFrame.Create((BitmapSource) renderTargetBitmap));
      IntPtr num = IntPtr.Zero;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        bmpBitmapEncoder.Save((Stream) memoryStream);
        // Rewinds past the encoder's writes so Bitmap reads the BMP from its header.
        memoryStream.Seek(0L, SeekOrigin.Begin);
        using (Bitmap bitmap = new Bitmap((Stream) memoryStream))
          num = bitmap.GetHbitmap();
      }
      return num;
    }

    public WpfCapture(int width, int height)
    {
      this.width = width;
      this.height = height;
      this.rect = new Rect(0.0, 0.0, (double) width, (double) height);
      this.drawingVisual = new DrawingVisual();
      this.drawingContext = this.drawingVisual.RenderOpen();
    }

    public void DrawRectangle(Brush brush)
    {
      this.drawingContext.DrawRectangle(brush, (Pen) null, this.rect);
    }

    public void DrawImage(ImageSource imageSource)
    {
      this.drawingContext.DrawImage(imageSource, this.rect);
    }

    /// <summary>
    /// At 96 DPI, rect units equal pixels, so a 10,10,50,50 rect places the image in that pixel
    /// region.
    /// </summary>
    public void DrawImage(ImageSource imageSource, Rect rect)
    {
      this.drawingContext.DrawImage(imageSource, rect);
    }

    public IntPtr ToHBitmap()
    {
      // Closing commits every earlier draw to the visual, so all Draw calls must come before this.
      this.drawingContext.Close();
      RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(this.width, this.height, 96.0, 96.0, PixelFormats.Pbgra32);
      renderTargetBitmap.Render((Visual) this.drawingVisual);
      BmpBitmapEncoder bmpBitmapEncoder = new BmpBitmapEncoder();
      bmpBitmapEncoder.Frames.Add(BitmapFrame.Create((BitmapSource) renderTargetBitmap));
      IntPtr num = IntPtr.Zero;
      using (MemoryStream memoryStream = new MemoryStream())
      {
        bmpBitmapEncoder.Save((Stream) memoryStream);
        memoryStream.Seek(0L, SeekOrigin.Begin);
        using (Bitmap bitmap = new Bitmap((Stream) memoryStream))
          num = bitmap.GetHbitmap();
      }
      return num;
    }
  }
}
