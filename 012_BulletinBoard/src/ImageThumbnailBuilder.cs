/*
 * Produces scaled-down copies of an image file and keeps the last one, so callers can tell when a
 * resize is worth a new bitmap. GetThumbnail reopens the file on each call and records its
 * original size. It fits the target to the requested width and limits the height, never exceeding
 * the original size, and the result becomes the current bitmap. NeedsUpdate compares a requested
 * size against that bitmap using hysteresis ratios, so small changes reuse it.
 * GetThumbnailBitmapSource and CheckAndUpdate wrap the result as a WPF BitmapSource. Until
 * GetThumbnail has run, the original size is zero and NeedsUpdate returns true.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace BulletinBoard
{
    public class ImageThumbnailBuilder
    {
        /// <summary>
        /// A rebuild is triggered when a requested side exceeds the current side by this factor;
        /// with a current width of 200, a request of 251 triggers one.
        /// </summary>
        const double UPDATE_UPSCALE_RATIO = 1.25;
        /// <summary>
        /// A rebuild is also triggered when the request drops below half of the current width, or
        /// below half of the last requested height.
        /// </summary>
        const double UPDATE_DOWNSCALE_RATIO = 0.5;
        /// <summary>
        /// When the ratio is not fixed, the width-fitted height may run to twice the requested
        /// height before it is cut.
        /// </summary>
        const double HEIGHT_MARGIN_RATIO = 2.0;

        int _originalWidth = 0;
        int _originalHeight = 0;
        /// <summary>
        /// Holds the height passed to the last GetThumbnail. The downscale test uses it because the
        /// bitmap's own height may be the width-fitted height, not the request.
        /// </summary>
        int _currentRequestHeight = 0;
        int _currentWidth = 0;
        int _currentHeight = 0;
        Bitmap _currentBitmap = null;
        String _path = null;
        bool _fixedRatio = false;
        public int OriginalWidth { get { return _originalWidth; } }
        public int OriginalHeight { get { return _originalHeight; } }
        public int CurrentWidth { get { return _currentWidth; } }
        public int CurrentHeight { get { return _currentHeight; } }

        /// <summary>
        /// GetThumbnail sets this to true; nothing in this class clears it.
        /// </summary>
        public bool IsThumbnailUpdated { get; set; }

        /// <summary>
        /// With fixedRatio true, a width-fitted height taller than the request is cut to the
        /// requested height. Otherwise the height may reach twice the request.
        /// </summary>
        public ImageThumbnailBuilder(string path, bool fixedRatio)
        {
            _path = path;
            _fixedRatio = fixedRatio;
        }

        /// <summary>
        /// Loads an earlier bitmap as the current one. The original size and the request height are
        /// left untouched, so NeedsUpdate still returns true until GetThumbnail runs.
        /// </summary>
        public void LoadThumbnailCache(Stream stream)
        {
            _currentBitmap = new Bitmap(stream);
            _currentWidth = _currentBitmap.Width;
            _currentHeight = _currentBitmap.Height;
        }

        public Stream CurrentImageToStream()
        {
            if (_currentBitmap == null)
            {
                return null;
            }
            MemoryStream stream = new MemoryStream();
            // The bitmap is saved as PNG and the stream is rewound to 0 so the caller reads it
            // from the start; the caller owns the returned stream.
            _currentBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        public bool NeedsUpdate(double width, double height)
        {
            if (_originalWidth == 0 || _originalHeight == 0)
            {
                MyDebug.WriteLine("NeedsUpdate: Original size 0");
                return true;
            }
            if (_currentWidth == 0 || _currentHeight == 0)
            {
                MyDebug.WriteLine("NeedsUpdate: Current size 0");
                return true;
            }
            if (_currentBitmap == null)
            {
                MyDebug.WriteLine("NeedsUpdate: _currentBitmap is null");
                return true;
            }

            // When the current bitmap is already at full resolution, upscaling cannot add detail,
            // so both the upscale and height-ratio tests below return false.
            bool isOriginalSize = (_currentWidth == _originalWidth && _currentHeight == _originalHeight);

            // 縦か横どちらかが current より大きかったら
            if (_currentWidth * UPDATE_UPSCALE_RATIO < width
                || _currentHeight * UPDATE_UPSCALE_RATIO < height)
            {
                // For example, with a current bitmap of 200×150 and a request of 260×150, 250 <
                // 260 means a rebuild, unless the bitmap is already the original.
                if (isOriginalSize)
                {
                    MyDebug.WriteLine("NeedsUpdate: Upscale. Original size. current ({0}, {1}) required ({2}, {3})", _currentWidth, _currentHeight, width, height);
                    return false;
                }
                MyDebug.WriteLine("NeedsUpdate: Upscale. current ({0}, {1}) required ({2}, {3})", _currentWidth, _currentHeight, width, height);
                return true;
            }

            // For example, with a current width of 400, a requested width of 190 is below 200, so
            // a rebuild is triggered.
            if (width < _currentWidth * UPDATE_DOWNSCALE_RATIO
                || height < _currentRequestHeight * UPDATE_DOWNSCALE_RATIO)
            {
                MyDebug.WriteLine("NeedsUpdate: Downscale. current ({0}, {1}) required ({2}, {3})", _currentWidth, _currentHeight, width, height);
                return true;
            }

            // 縦横比と上限で切る
            double availableHeight = Math.Ceiling(width * _currentHeight / _currentWidth);
            // Checks whether the current bitmap, scaled to the new width, is tall enough. For
            // example, with a current bitmap of 200×100 and a request of 220×120,
            // ceil(220×100/200) = 110 < 120, so a rebuild is triggered.
            if (availableHeight < Math.Floor(height))
            {
                if (isOriginalSize)
                {
                    MyDebug.WriteLine("NeedsUpdate: Height ratio. Original size. current ({0}, {1}) required ({2}, {3})", _currentWidth, _currentHeight, width, height);
                    return false;
                }
                MyDebug.WriteLine("NeedsUpdate: Height ratio. current ({0}, {1}) available height [{2}] required ({3}, {4})", _currentWidth, _currentHeight, availableHeight, width, height);
                return true;
            }
            return false;
        }

        public void CheckAndUpdate(System.Windows.Controls.Image image, double width, double height)
        {
            // A rebuild also happens when the Image has no Source yet, whatever NeedsUpdate says.
            if (NeedsUpdate(width, height) || image.Source == null)
            {
                image.Source = GetThumbnailBitmapSource(width, height);
            }
        }

        public BitmapSource GetThumbnailBitmapSource(double width, double height)
        {
            BitmapSource bitmapSource = null;
            Bitmap thumbnail = GetThumbnail(width, height);
            // CreateBitmapSourceFromHBitmap copies the pixels, so the GDI handle is passed to
            // DeleteObject right afterwards. The thumbnail Bitmap itself is kept as
            // _currentBitmap.
            IntPtr handle = thumbnail.GetHbitmap();
            bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty,
                         BitmapSizeOptions.FromEmptyOptions());
            Interop.DeleteObject(handle);
            return bitmapSource;
        }

        public Bitmap GetThumbnail(double width, double height)
        {
            // The source file is opened on every call and disposed at the end; the returned
            // thumbnail is a separate Bitmap.
            using (Bitmap bitmap = new Bitmap(_path))
            {
                _originalWidth = bitmap.Width;
                _originalHeight = bitmap.Height;

                // バックで作る
                int thumbWidth = (int)width;
                // The requested sizes are truncated to whole pixels.
                int thumbHeight = (int)height;

                // 横幅合わせて作った場合の高さ
                int heightFromWidth = (int)Math.Ceiling(width * _originalHeight / _originalWidth);
                // 縦幅より好きまくっていたいとき(横幅で切ったほうが縦長のとき)は
                if (heightFromWidth < height)
                {
                    // 横幅に合わせる
                    thumbHeight = heightFromWidth;
                }
                else if (!_fixedRatio)
                {

                    // width/height で切った場合, 横幅優先だと縦幅がだいぶ余ってしまう場合に縦幅 * MARGINまで調整する
                    if (heightFromWidth < height * HEIGHT_MARGIN_RATIO)
                    {
                        thumbHeight = heightFromWidth;
                    }
                    else
                    {
                        // For example, an original of 1000×2000 with a request of 300×200 gives a
                        // heightFromWidth of 600. That is not below 400 (200×2), so thumbHeight
                        // becomes 400 and the result is 300×400.
                        thumbHeight = (int)(height * HEIGHT_MARGIN_RATIO);
                    }
                }

                // 最大はオリジナルサイズ
                if (_originalWidth < thumbWidth)
                {
                    // Each side is capped on its own. For example, an original of 100×80 with a
                    // request of 300×300 gives a first target of 300×240, which is capped to
                    // 100×80, the original.
                    thumbWidth = _originalWidth;
                }
                if (_originalHeight < thumbHeight)
                {
                    thumbHeight = _originalHeight;
                }

                // The source region spans the full width, and its height uses the same scale as
                // the target. This keeps the proportions: taller targets show more of the image
                // from the top, and shorter ones crop the bottom.
                int srcWidth = _originalWidth;
                int srcHeight = thumbHeight * srcWidth / thumbWidth;

                System.Drawing.Imaging.PixelFormat pixelFormat = bitmap.PixelFormat;
                // Graphics.FromImage cannot draw on an indexed-format bitmap, so such images are
                // redrawn into 24bpp RGB.
                if ((pixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0)
                {
                    pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                Bitmap tmpBitmap = new Bitmap(thumbWidth, thumbHeight, pixelFormat);
                using (var graphics = Graphics.FromImage(tmpBitmap))
                {
                    graphics.DrawImage(bitmap,
                        new Rectangle(0, 0, thumbWidth, thumbHeight),
                        0, 0,
                        srcWidth, srcHeight,
                        GraphicsUnit.Pixel);
                }

                // These fields hold the state that NeedsUpdate later compares against.
                _currentRequestHeight = (int)height;
                _currentBitmap = tmpBitmap;
                _currentWidth = tmpBitmap.Width;
                _currentHeight = tmpBitmap.Height;
                IsThumbnailUpdated = true;
                MyDebug.WriteLine("GetThumbnail request ({0}, {1}) result ({2}, {3}) original ({4}, {5})", width, height, _currentBitmap.Width, _currentBitmap.Height, _originalWidth, _originalHeight);
                return tmpBitmap;
            }
        }
    }
}
