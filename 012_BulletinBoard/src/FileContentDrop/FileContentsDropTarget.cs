/*
 * Reads files that a drop carries as data rather than as paths on disk. Drop reads the whole
 * descriptor block from global memory, preferring the Unicode format when the data object offers
 * it, and parses it into a name and an optional size per file. For each index it then asks for
 * FileContents with that index as lindex, reads whichever medium the source returns, and raises
 * DroppedByteArrayAvailable. Each medium is released in a finally block once its bytes are copied
 * out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using BulletinBoard.ApiAccessor;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace BulletinBoard.FileContentDrop
{
    /// <summary>
    /// Reads virtual files from a drop, such as a mail attachment dragged out of a mail program:
    /// their names from "FileGroupDescriptorW" (or the ANSI "FileGroupDescriptor") and their
    /// bytes from "FileContents" (a stream or global memory), one index per file. Each file read
    /// raises DroppedByteArrayAvailable.
    /// </summary>
    public class FileContentsDropTarget
    {
        /// <summary>
        /// Registered clipboard format names; GetFormat turns each into its ID through
        /// RegisterClipboardFormat.
        /// </summary>
        const string FILE_GROUP_DESCRIPTOR_W = "FileGroupDescriptorW";
        const string FILE_GROUP_DESCRIPTOR = "FileGroupDescriptor";
        const string FILE_CONTENTS = "FileContents";
        /// <summary>
        /// FILEDESCRIPTOR: the name (MAX_PATH characters) follows 72 bytes of flags, attributes,
        /// times and size.
        /// </summary>
        const int DESCRIPTOR_NAME_OFFSET = 72;
        /// <summary>
        /// Within a FILEDESCRIPTOR, nFileSizeHigh sits at 64 and nFileSizeLow follows at 68;
        /// FD_FILESIZE is the dwFlags bit that says both hold a valid size.
        /// </summary>
        const int DESCRIPTOR_SIZE_HIGH_OFFSET = 64;
        const int FD_FILESIZE = 0x40;
        const int MAX_PATH = 260;

        /// <summary>
        /// One file of a FILEGROUPDESCRIPTOR; Size is -1 when the descriptor does not give it.
        /// </summary>
        internal class FileDescriptor
        {
            public string FileName;
            public long Size;
        }

        /// <summary>
        /// Raised once per file that is read, in descriptor order, on the thread that calls Drop;
        /// with no handler the contents are still read, then discarded.
        /// </summary>
        public event DroppedByteArrayAvailableHandler DroppedByteArrayAvailable;

        public bool CanDrop(ComTypes.IDataObject data)
        {
            return HasFormat(data, FILE_GROUP_DESCRIPTOR_W) || HasFormat(data, FILE_GROUP_DESCRIPTOR);
        }

        /// <summary>
        /// data is a COM data object (the WPF DataObject of a drop is one). A file whose contents
        /// cannot be read is skipped.
        /// </summary>
        public void Drop(object data)
        {
            // Throws InvalidCastException for an object that is not a COM data object, before
            // anything is read.
            var dataObject = (ComTypes.IDataObject)data;
            bool unicode = HasFormat(dataObject, FILE_GROUP_DESCRIPTOR_W);
            byte[] descriptor = GetHGlobalData(dataObject, unicode ? FILE_GROUP_DESCRIPTOR_W : FILE_GROUP_DESCRIPTOR);
            List<FileDescriptor> files = ParseFileGroupDescriptor(descriptor, unicode);
            for (int i = 0; i < files.Count; i++)
            {
                // A file that fails (an unexpected medium, a COM error) is logged and skipped, so
                // later files are still read.
                try
                {
                    byte[] bytes = GetFileContents(dataObject, i, files[i].Size);
                    if (DroppedByteArrayAvailable != null)
                    {
                        DroppedByteArrayAvailable(this, files[i].FileName, bytes);
                    }
                }
                catch (Exception ex)
                {
                    MyDebug.WriteLine(ex);
                }
            }
        }

        /// <summary>
        /// FILEGROUPDESCRIPTOR: a count, then one FILEDESCRIPTOR (W: 592 bytes, A: 332) per file.
        /// </summary>
        internal static List<FileDescriptor> ParseFileGroupDescriptor(byte[] bytes, bool unicode)
        {
            // Unicode names take two bytes per character. Example for W: descriptorSize = 72 + 520
            // = 592, so file 1 starts at 4 + 592 = 596 and its name at 668.
            int nameBytes = unicode ? MAX_PATH * 2 : MAX_PATH;
            int descriptorSize = DESCRIPTOR_NAME_OFFSET + nameBytes;
            Encoding encoding = unicode ? Encoding.Unicode : Encoding.Default;
            int count = BitConverter.ToInt32(bytes, 0);
            var files = new List<FileDescriptor>();
            for (int i = 0; i < count; i++)
            {
                int offset = 4 + i * descriptorSize;
                string name = encoding.GetString(bytes, offset + DESCRIPTOR_NAME_OFFSET, nameBytes);
                // The name field has a fixed length and is padded with NULs; the text is cut at
                // the first NUL, or kept whole when the field is full.
                int end = name.IndexOf('\0');
                long size = -1;
                // Size stays -1 unless dwFlags has FD_FILESIZE. Example: high = 1 and low = 16
                // give (1 << 32) | 16 = 4294967312.
                if ((BitConverter.ToInt32(bytes, offset) & FD_FILESIZE) != 0)
                {
                    size = ((long)BitConverter.ToUInt32(bytes, offset + DESCRIPTOR_SIZE_HIGH_OFFSET) << 32)
                        | BitConverter.ToUInt32(bytes, offset + DESCRIPTOR_SIZE_HIGH_OFFSET + 4);
                }
                files.Add(new FileDescriptor { FileName = end < 0 ? name : name.Substring(0, end), Size = size });
            }
            return files;
        }

        static ComTypes.FORMATETC GetFormat(string format, int index, ComTypes.TYMED tymed)
        {
            // Registered IDs lie in 0xC000 to 0xFFFF, so the cast keeps the same 16 bits as a
            // negative short. lindex -1 asks for all of the data.
            return new ComTypes.FORMATETC
            {
                cfFormat = (short)NativeMethods.RegisterClipboardFormat(format),
                dwAspect = ComTypes.DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = tymed
            };
        }

        static bool HasFormat(ComTypes.IDataObject data, string format)
        {
            ComTypes.FORMATETC formatEtc = GetFormat(format, -1, ComTypes.TYMED.TYMED_HGLOBAL);
            // QueryGetData returns S_OK (0) only when the format is available on that medium; any
            // other HRESULT counts as absent.
            return data.QueryGetData(ref formatEtc) == 0;
        }

        static byte[] GetHGlobalData(ComTypes.IDataObject data, string format)
        {
            ComTypes.FORMATETC formatEtc = GetFormat(format, -1, ComTypes.TYMED.TYMED_HGLOBAL);
            ComTypes.STGMEDIUM medium;
            // GetData throws when the source refuses, and then no medium exists, so the try that
            // releases it starts only afterwards.
            data.GetData(ref formatEtc, out medium);
            try
            {
                return ReadHGlobal(medium.unionmember, -1);
            }
            finally
            {
                NativeMethods.ReleaseStgMedium(ref medium);
            }
        }

        static byte[] GetFileContents(ComTypes.IDataObject data, int index, long size)
        {
            // Both medium flags are offered so the source can pick one; medium.tymed then says
            // which it filled, and any other medium is refused.
            ComTypes.FORMATETC formatEtc = GetFormat(FILE_CONTENTS, index, ComTypes.TYMED.TYMED_ISTREAM | ComTypes.TYMED.TYMED_HGLOBAL);
            ComTypes.STGMEDIUM medium;
            data.GetData(ref formatEtc, out medium);
            try
            {
                if (medium.tymed == ComTypes.TYMED.TYMED_HGLOBAL)
                {
                    return ReadHGlobal(medium.unionmember, size);
                }
                if (medium.tymed == ComTypes.TYMED.TYMED_ISTREAM)
                {
                    // The wrapper holds its own reference, released here; the medium's reference
                    // is released by ReleaseStgMedium in the outer finally.
                    var stream = (ComTypes.IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    try
                    {
                        return ReadStream(stream);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(stream);
                    }
                }
                throw new NotSupportedException("FileContents medium " + medium.tymed);
            }
            finally
            {
                NativeMethods.ReleaseStgMedium(ref medium);
            }
        }

        /// <summary>
        /// The memory block may be larger than the file: size, when known, gives its length.
        /// </summary>
        static byte[] ReadHGlobal(IntPtr hglobal, long size)
        {
            IntPtr pointer = NativeMethods.GlobalLock(hglobal);
            try
            {
                long length = (long)NativeMethods.GlobalSize(hglobal).ToUInt64();
                // GlobalSize may round the block up. Example: size 1000 with a 1024-byte block
                // gives 1000 bytes; size -1 or 2000 keeps 1024.
                if (0 <= size && size < length)
                {
                    length = size;
                }
                var bytes = new byte[length];
                Marshal.Copy(pointer, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                NativeMethods.GlobalUnlock(hglobal);
            }
        }

        static byte[] ReadStream(ComTypes.IStream stream)
        {
            var buffer = new byte[64 * 1024];
            // IStream.Read reports the byte count through a pointer, so one int of unmanaged
            // memory is kept for it across all reads.
            IntPtr readCount = Marshal.AllocCoTaskMem(sizeof(int));
            try
            {
                using (var result = new MemoryStream())
                {
                    while (true)
                    {
                        stream.Read(buffer, buffer.Length, readCount);
                        int read = Marshal.ReadInt32(readCount);
                        if (read <= 0)
                        {
                            return result.ToArray();
                        }
                        result.Write(buffer, 0, read);
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(readCount);
            }
        }
    }
}
