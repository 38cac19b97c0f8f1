/*
 * Turns a shell item, named by a parsing path or an ID list, into images through
 * IShellItemImageFactory. A CreateImageFactory overload must succeed before any extract call,
 * since each of them uses the factory it stored, and ReleaseImageFactory drops it. The factory
 * returns an HBITMAP, which ToBitmapSourceAndDelete copies into a frozen BitmapSource and then
 * deletes. Only ExtractIconHBITMAP hands the raw handle to its caller. Thumbnail requests give
 * null or false when the shell has none, while icon requests let the shell's COM error reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BulletinBoard.ApiAccessor
{
    /// <summary>
    /// Icons and thumbnails of a shell item, through the shell's IShellItemImageFactory. The
    /// factory is made by CreateImageFactory and released by ReleaseImageFactory.
    /// </summary>
    public class ThumbnailBuilder
    {
        const int SIIGBF_ICONONLY = 0x4;
        const int SIIGBF_THUMBNAILONLY = 0x8;

        /// <summary>
        /// Null until a CreateImageFactory call succeeds, and null again after ReleaseImageFactory;
        /// a failed create leaves the previous value in place.
        /// </summary>
        IShellItemImageFactory _factory;

        public bool CreateImageFactory(string path)
        {
            try
            {
                Guid iid = typeof(IShellItemImageFactory).GUID;
                _factory = (IShellItemImageFactory)Preview.ShellNativeMethods.SHCreateItemFromParsingName(path, null, ref iid);
                return true;
            }
            catch (Exception ex)
            {
                // A path that cannot be parsed is logged and reported as false rather than thrown.
                MyDebug.WriteLine(ex);
                return false;
            }
        }

        public bool CreateImageFactory(List<byte> idList)
        {
            // Allocated before the try so that the finally frees it whether or not the item is
            // created.
            IntPtr pidl = NativeMethods.AllocIDList(idList);
            try
            {
                Guid iid = typeof(IShellItemImageFactory).GUID;
                _factory = (IShellItemImageFactory)NativeMethods.SHCreateItemFromIDList(pidl, ref iid);
                return true;
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
                return false;
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        public void ReleaseImageFactory()
        {
            if (_factory != null)
            {
                Marshal.ReleaseComObject(_factory);
                _factory = null;
            }
        }

        public BitmapSource ExtractIconImage(int width, int height)
        {
            return ToBitmapSourceAndDelete(ExtractIconHBITMAP(width, height));
        }

        /// <summary>
        /// Null when the item has no thumbnail (only an icon).
        /// </summary>
        public BitmapSource ExtractThumbnail(int width, int height)
        {
            IntPtr hbitmap = GetImage(width, height, SIIGBF_THUMBNAILONLY);
            // A zero handle is what GetImage returns after a COMException, so in that case there
            // is no bitmap to convert or delete.
            return hbitmap == IntPtr.Zero ? null : ToBitmapSourceAndDelete(hbitmap);
        }

        /// <summary>
        /// Saves the thumbnail as PNG; false when the item has none.
        /// </summary>
        public bool ExtractThumbnailToFile(string path, int width, int height)
        {
            BitmapSource thumbnail = ExtractThumbnail(width, height);
            if (thumbnail == null)
            {
                return false;
            }
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(thumbnail));
            // FileMode.Create replaces any existing file at path; nothing is written when there is
            // no thumbnail.
            using (var stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
            }
            return true;
        }

        /// <summary>
        /// The caller deletes the HBITMAP.
        /// </summary>
        public IntPtr ExtractIconHBITMAP(int width, int height)
        {
            IntPtr hbitmap;
            // There is no catch here, unlike GetImage: a COMException from the shell reaches the
            // caller, including through ExtractIconImage.
            _factory.GetImage(new NativeMethods.SIZE { cx = width, cy = height }, SIIGBF_ICONONLY, out hbitmap);
            return hbitmap;
        }

        IntPtr GetImage(int width, int height, int flags)
        {
            try
            {
                IntPtr hbitmap;
                _factory.GetImage(new NativeMethods.SIZE { cx = width, cy = height }, flags, out hbitmap);
                return hbitmap;
            }
            catch (COMException ex)
            {
                MyDebug.WriteLine(ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// The shell gives 32-bit DIB sections with premultiplied alpha; some thumbnails leave
        /// alpha at zero, and those are read as opaque.
        /// </summary>
        static BitmapSource ToBitmapSourceAndDelete(IntPtr hbitmap)
        {
            try
            {
                NativeMethods.DIBSECTION dib;
                // GetObject returns 0 when it cannot describe the handle. A bitmap with no bits
                // pointer, or of a depth other than 32, goes through WPF's own conversion instead.
                if (NativeMethods.GetObject(hbitmap, Marshal.SizeOf(typeof(NativeMethods.DIBSECTION)), out dib) == 0
                    || dib.dsBm.bmBits == IntPtr.Zero || dib.dsBm.bmBitsPixel != 32)
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hbitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                int width = dib.dsBm.bmWidth;
                int height = dib.dsBm.bmHeight;
                int stride = dib.dsBm.bmWidthBytes;
                var pixels = new byte[stride * height];
                // Rows are copied one at a time so the image can be flipped. For example, with
                // height 3 in a bottom-up DIB, output row 0 comes from stored row 2. The long cast
                // keeps source * stride from overflowing int.
                for (int y = 0; y < height; y++)
                {
                    // A positive height is a bottom-up DIB.
                    int source = 0 < dib.biHeight ? height - 1 - y : y;
                    Marshal.Copy(new IntPtr(dib.dsBm.bmBits.ToInt64() + (long)source * stride), pixels, y * stride, stride);
                }
                bool hasAlpha = false;
                // Index 3 and every fourth byte after it is the alpha byte of a BGRA pixel, and
                // the scan stops at the first nonzero one. All-zero alpha selects Bgr32, which
                // ignores that byte, so the image shows opaque.
                for (int i = 3; i < pixels.Length && !hasAlpha; i += 4)
                {
                    hasAlpha = pixels[i] != 0;
                }
                BitmapSource bitmap = BitmapSource.Create(width, height, 96, 96,
                    hasAlpha ? PixelFormats.Pbgra32 : PixelFormats.Bgr32, null, pixels, stride);
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                bitmap.Freeze();
                return bitmap;
            }
            finally
            {
                // Runs on every path, the fallback and exceptions included, so the HBITMAP is
                // always deleted here.
                Interop.DeleteObject(hbitmap);
            }
        }

        [ComImport, Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellItemImageFactory
        {
            /// <summary>
            /// flags selects icon only or thumbnail only; the HBITMAP returned belongs to the
            /// caller.
            /// </summary>
            void GetImage(NativeMethods.SIZE size, int flags, out IntPtr hbitmap);
        }
    }
}
