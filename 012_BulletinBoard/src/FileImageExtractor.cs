/*
 * Builds cached icon and thumbnail image files for a shell file, and resizes images into gadget
 * storage. CreateCache extracts and saves an icon, then optionally a thumbnail, which it writes
 * either straight to the storage path or as a bitmap. It releases the builder's image factory in a
 * finally block. ResizeImage fits an image into a requested box as PNG without enlarging it.
 * ResizeImageAndCache skips work when the current bitmap already has the requested size, and
 * otherwise stores the resized PNG and reloads it from storage.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using BulletinBoard.ApiAccessor;
using BulletinBoard.Gadget;
using System.Drawing.Imaging;
using BulletinBoard.Share;

namespace BulletinBoard
{
    class FileImageExtractor
    {
        /// <summary>
        /// thumbnailSaved is false from the start, but iconSaved is assigned only after the icon is
        /// saved, so any exception leaves both outputs to the caller's own values.
        /// </summary>
        public static void CreateCache(IShellFile shellFile, bool saveThumbnail,
            out bool iconSaved, out bool thumbnailSaved, IGadgetStorage storage, string iconFileName, string thumbnailFileName)
        {
            BitmapSource thumbnail = null;
            thumbnailSaved = false;
            var thumbnailBuilder = shellFile.CreateThumbnailBuilder();
            // The null check sits outside the try, so nothing is released when there is no
            // builder.
            if (thumbnailBuilder == null)
            {
                throw new NullReferenceException("CreateCache: ApiAccessor.ThumbnailBuilder is null");
            }
            try
            {
                // The icon is first taken at 256x256, and when FileGadget.CanTrim accepts that
                // image with 64, it is re-extracted at 64x64 instead.
                thumbnail = thumbnailBuilder.ExtractIconImage(256, 256);
                if (FileGadget.CanTrim(thumbnail, 64))
                {
                    thumbnail = thumbnailBuilder.ExtractIconImage(64, 64);
                }

                FileGadget.SaveBitmapSource(thumbnail, iconFileName, storage);
                MyDebug.WriteLine("Save icon [{0}]", iconFileName);
                iconSaved = true;

                thumbnail = null;

                if (saveThumbnail)
                {
                    BitmapSource thumbnailOrg = thumbnailBuilder.ExtractThumbnail(256, 256);
                    // This path needs storage to be a GadgetStorage, because of the cast used to
                    // get a real file path for ExtractThumbnailToFile.
                    if (thumbnailOrg != null && FileGadget.CanTrim(thumbnailOrg, 1))
                    {
                        string path = ((GadgetStorage)storage).GetPath(thumbnailFileName);
                        MyDebug.WriteLine("Thumbnail can be trimmed. ExtractThumbnailToFile [{0}]", path);
                        bool saveDone = false;
                        try
                        {
                            saveDone = thumbnailBuilder.ExtractThumbnailToFile(path, 256, 256);
                        }
                        catch (Exception ex)
                        {
                            MyDebug.WriteLine(ex);
                        }
                        // When the direct write fails or throws, thumbnailOrg stays set and the
                        // bitmap is saved through storage below instead.
                        if (saveDone)
                        {
                            MyDebug.WriteLine("Save thumbnail [{0}]", path);
                            thumbnailSaved = true;
                            thumbnailOrg = null; // avoid thumbnail != null
                        }
                    }

                    // Also reached when CanTrim rejects the thumbnail; a null extraction leaves
                    // thumbnailSaved false.
                    if (thumbnailOrg != null)
                    {
                        FileGadget.SaveBitmapSource(thumbnailOrg, thumbnailFileName, storage);
                        MyDebug.WriteLine("Save thumbnail [{0}] [{1}]", thumbnailFileName, storage);
                        thumbnailSaved = true;
                        thumbnailOrg = null;
                    }
                }
            }
            finally // finally はreturn 後にも実行される
            {
                // The factory is released on exceptions as well as on normal exit.
                thumbnailBuilder.ReleaseImageFactory();
            }
        }

        public static void DumpImage(BitmapSource image, string path)
        {
            try
            {
                string dump = "";
                // Each pixel is read as four bytes with a row stride of width*4. Every pixel
                // prints as its four byte values followed by two spaces, and each row ends with a
                // newline.
                int stride = image.PixelWidth * 4;
                int height = image.PixelHeight;
                int width = image.PixelWidth;
                var pixels = new byte[width * 4 * height];
                image.CopyPixels(pixels, stride, 0);

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < stride; j += 4)
                    {
                        dump += string.Format("{0} {1} {2} {3}  ",
                            pixels[i * stride + j],
                            pixels[i * stride + j + 1],
                            pixels[i * stride + j + 2],
                            pixels[i * stride + j + 3]
                            );
                    }
                    dump += "\n";
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine(ex);
            }
        }

        /// <summary>
        /// Trace for a 400x300 original and a 100x100 request: the width fit gives a height of 75,
        /// and the height fit gives a width of 133, which is not below 100. The result is 100x75,
        /// and the source height is 75*400/100=300, so the whole image is drawn. With a 40x30
        /// original, both sizes are clamped to 40x30, so images are never enlarged.
        /// </summary>
        public static MemoryStream ResizeImage(string path, double width, double height)
        {
            using (var original = new Bitmap(path))
            {
                int originalWidth = original.Width;
                int originalHeight = original.Height;

                int resultWidth = (int)width; // result image size
                int resultHeight = (int)height; // resurt image size
                // try to fit width
                int fixedHeight = (int)(width * originalHeight / originalWidth);
                // Math.Max keeps very wide or tall images from rounding a side down to zero.
                fixedHeight = Math.Max(1, fixedHeight);
                if (fixedHeight < height)
                {
                    resultHeight = fixedHeight;
                }

                // try to fit height
                int fixedWidth = (int)(height * originalWidth / originalHeight);
                fixedWidth = Math.Max(1, fixedWidth);
                if (fixedWidth < width)
                {
                    resultWidth = fixedWidth;
                }

                if (originalWidth < resultWidth)
                {
                    resultWidth = originalWidth;
                }
                if (originalHeight < resultHeight)
                {
                    resultHeight = originalHeight;
                }

                int fixedOriginalWidth = originalWidth;
                // The source rectangle always spans the full original width, and its height is
                // derived from the result's aspect ratio.
                int fixedOriginalHeight = resultHeight * fixedOriginalWidth / resultWidth; // cut bottom part of orginal. keep aspect ratio of thumbnail
                fixedOriginalHeight = Math.Max(1, fixedOriginalHeight); // at least 1x1

                System.Drawing.Imaging.PixelFormat pixelFormat = original.PixelFormat;
                // GDI+ cannot create a Graphics on an indexed-format bitmap, so indexed images are
                // drawn into a 24bpp RGB bitmap instead.
                if ((pixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0)
                {
                    pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
                }
                using (var resized = new Bitmap(resultWidth, resultHeight, pixelFormat))
                {
                    using (Graphics gr = Graphics.FromImage(resized))
                    {
                        gr.DrawImage(original,
                            new Rectangle(0, 0, resultWidth, resultHeight),
                            0, 0, fixedOriginalWidth, fixedOriginalHeight, GraphicsUnit.Pixel);
                    }
                    MyDebug.WriteLine("GetThumbnail request ({0}, {1}) result ({2}, {3}) original ({4}, {5})",
                        width, height, resultWidth, resultHeight, originalWidth, originalHeight);

                    MemoryStream resultStream = new MemoryStream();
                    // The PNG stream is rewound for the caller, which owns and must dispose it.
                    resized.Save(resultStream, System.Drawing.Imaging.ImageFormat.Png);
                    resultStream.Seek(0, SeekOrigin.Begin);
                    return resultStream;
                }
            }
        }

        public static BitmapSource ResizeImageAndCache(string imagePath, double width, double height, IGadgetStorage storage, string fileName, BitmapSource currentSource)
        {
            // When Utility.IsEqual, called with 2, finds the current size matching the request,
            // the existing bitmap is returned without resizing or writing.
            if (currentSource != null && Utility.IsEqual(currentSource.Width, width, 2) && Utility.IsEqual(currentSource.Height, height, 2))
            {
                return currentSource;
            }

            var resultStream = ResizeImage(imagePath, width, height);
            // The resized PNG is stored under fileName and then read back from storage, so the
            // returned bitmap is the cached copy.
            storage.Create(fileName, resultStream);
            MyDebug.WriteLine("ResizeImageAndCache size ({0}, {1}) path [{2}]", width, height, imagePath);

            var bm = FileGadget.CreateBitmapSoruceFromFile(fileName, storage);
            return bm;
        }
    }
}
