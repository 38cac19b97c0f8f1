/*
 * Static helpers that copy files, directory trees, streams and XML documents between storage back
 * ends. CopyFile uses File.Copy when both ends are LocalStorage and otherwise streams from
 * OpenRead into Create. CopyDirectory recurses through files, then subdirectories, using
 * GetSubDirectory views. LoadDocument, SaveDocument and CreateBitmapSoruceFromStorage wrap XML and
 * bitmap conversion around storage streams.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace BulletinBoard.Share
{
    public static class StorageHelper
    {
        public static void CopyFile(IBoardStorage sourceStorage, String sourceFile, IBoardStorage destStorage, String destFile)
        {
            if (sourceStorage is LocalStorage && destStorage is LocalStorage)
            {
                string srcFileStr = ((LocalStorage)sourceStorage).GetPath(sourceFile);
                string destFileStr = ((LocalStorage)destStorage).GetPath(destFile);
                // Passing true overwrites an existing destination file.
                System.IO.File.Copy(srcFileStr, destFileStr, true);
            }
            else
            {
                using (Stream readStream = sourceStorage.OpenRead(sourceFile))
                {
                    destStorage.Create(destFile, readStream);
                }
            }
        }

        public static void CopyDirectory(IBoardStorage sourceStorage, String sourceDir, IBoardStorage destStorage, String destDir)
        {
            // An existing destination directory is reused, not cleared, so files that exist only
            // at the destination remain.
            if (!destStorage.DirectoryExists(destDir))
            {
                destStorage.CreateDirectory(destDir);
            }

            IBoardStorage sourceSubStorage = sourceStorage.GetSubDirectory(sourceDir);
            IBoardStorage destSubStorage = destStorage.GetSubDirectory(destDir);

            {
                // The files at this level are copied first under unchanged names, then each
                // subdirectory is copied recursively.
                String[] directories = sourceSubStorage.GetFiles();
                foreach (String file in directories)
                {
                    CopyFile(sourceSubStorage, file, destSubStorage, file);
                }
            }
            {
                String[] directories = sourceSubStorage.GetDirectories();
                foreach (String subDir in directories)
                {
                    CopyDirectory(sourceSubStorage, subDir, destSubStorage, subDir);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null, so it can be used directly in log messages.
        /// </summary>
        public static String StorageToString(IBoardStorage storage)
        {
            if (storage != null)
            {
                return String.Format("{0}({1})", storage.GetStorageClassName(), storage.GetDescription());
            }
            return "";
        }

        public static void CopyStream(Stream source, Stream target)
        {
            CopyStream(source, target, null);
        }

        public static void CopyStream(Stream source, Stream target, CreateProgressHandler progressHandler)
        {
            // Copies in 4096-byte chunks until Read returns 0. The handler receives each chunk's
            // byte count, not a running total. Neither stream is rewound.
            byte[] buffer = new byte[4096];
            int readedCount = 0;
            while ((readedCount = source.Read(buffer, 0, 4096)) > 0)
            {
                target.Write(buffer, 0, readedCount);

                if (progressHandler != null)
                {
                    progressHandler(readedCount);
                }
            }
        }

        public static void CopyStorage(GadgetStorage sourceStorage, GadgetStorage destStorage)
        {
            String[] pinFiles = sourceStorage.GetFiles();
            foreach (String file in pinFiles)
            {
                // The stream is disposed in finally, so it is released even when Create throws.
                Stream readStream = sourceStorage.OpenRead(file);
                try
                {
                    destStorage.Create(file, readStream);
                }
                finally
                {
                    if (readStream != null) { readStream.Dispose(); }
                }
            }
        }

        /// <summary>
        /// Storageからdocumentをロード
        /// </summary>
        public static XDocument LoadDocument(IBoardStorage storage, String file)
        {
            // Returns null when OpenRead yields no stream.
            XDocument document = null;
            using (Stream readStream = storage.OpenRead(file))
            {
                if (readStream != null)
                {
                    using (XmlTextReader reader = new XmlTextReader(readStream))
                    {
                        // With XmlResolver set to null, external references in the document are
                        // not fetched while loading.
                        reader.XmlResolver = null;
                        document = XDocument.Load(reader);
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Storageにdocumentを保存
        /// </summary>
        public static void SaveDocument(IBoardStorage storage, String file, XDocument doc)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The document is written as UTF-16. Flush pushes everything into the MemoryStream
                // before the rewind. Create is called inside the writer's using block, because
                // disposing the writer would also close the stream.
                using (StreamWriter writer = new StreamWriter(stream, System.Text.UnicodeEncoding.Unicode))
                {
                    doc.Save(writer);
                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                    storage.Create(file, stream);
                }
            }
        }

        /// <summary>
        /// Storage のファイルから簡易作成
        /// </summary>
        public static BitmapSource CreateBitmapSoruceFromStorage(IBoardStorage storage, String file)
        {
            // Returns null when OpenRead yields no stream. Otherwise the GDI Bitmap is disposed
            // after its pixels are copied into the BitmapSource, and the handle is deleted.
            BitmapSource bitmapSource = null;
            using (Stream stream = storage.OpenRead(file))
            {
                if (stream != null)
                {
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                    {
                        IntPtr handle = bitmap.GetHbitmap();
                        bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty,
                                     BitmapSizeOptions.FromEmptyOptions());
                        Interop.DeleteObject(handle);
                    }
                }

            }
            return bitmapSource;
        }
    }
}
