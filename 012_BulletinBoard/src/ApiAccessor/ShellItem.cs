using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using BulletinBoard.Preview;

namespace BulletinBoard.ApiAccessor
{
    /// <summary>
    /// A shell item (IShellItem) made from a path or an item ID list.
    /// </summary>
    public class ShellItem : IDisposable
    {
        const uint SFGAO_LINK = 0x00010000;
        const uint SFGAO_FOLDER = 0x20000000;

        IShellItem _item;

        ShellItem(IShellItem item)
        {
            _item = item;
        }

        public static ShellItem FromPath(string path)
        {
            Guid iid = typeof(IShellItem).GUID;
            return new ShellItem((IShellItem)ShellNativeMethods.SHCreateItemFromParsingName(path, null, ref iid));
        }

        public static ShellItem FromItemIdList(List<byte> idList)
        {
            IntPtr pidl = NativeMethods.AllocIDList(idList);
            try
            {
                Guid iid = typeof(IShellItem).GUID;
                return new ShellItem((IShellItem)NativeMethods.SHCreateItemFromIDList(pidl, ref iid));
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// Splits the "Shell IDList Array" clipboard format (CIDA: a count, count + 1 offsets, the
        /// parent folder's ID list and the items' lists relative to it) into one absolute ID list
        /// per item, each ending with its two-byte terminator.
        /// </summary>
        public static List<List<byte>> ParseIDListArray(List<byte> bytes)
        {
            var lists = new List<List<byte>>();
            int count = BitConverter.ToInt32(bytes.ToArray(), 0);
            int parentOffset = ReadOffset(bytes, 0);
            List<byte> parent = bytes.GetRange(parentOffset, IDListSize(bytes, parentOffset) - 2);
            for (int i = 1; i <= count; i++)
            {
                int offset = ReadOffset(bytes, i);
                var list = new List<byte>(parent);
                list.AddRange(bytes.GetRange(offset, IDListSize(bytes, offset)));
                lists.Add(list);
            }
            return lists;
        }

        /// <summary>
        /// The file system path of an ID list, or null for an item that has none.
        /// </summary>
        public static string GetPathFromIDList(List<byte> idList)
        {
            IntPtr pidl = NativeMethods.AllocIDList(idList);
            try
            {
                var path = new StringBuilder(NativeMethods.MAX_PATH);
                return NativeMethods.SHGetPathFromIDListW(pidl, path) ? path.ToString() : null;
            }
            finally
            {
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        public string GetDisplayName()
        {
            IntPtr name;
            _item.GetDisplayName(SIGDN.SIGDN_NORMALDISPLAY, out name);
            try
            {
                return Marshal.PtrToStringUni(name);
            }
            finally
            {
                Marshal.FreeCoTaskMem(name);
            }
        }

        public bool IsLink()
        {
            return HasAttribute(SFGAO_LINK);
        }

        public bool IsFolder()
        {
            return HasAttribute(SFGAO_FOLDER);
        }

        public void Dispose()
        {
            if (_item != null)
            {
                Marshal.ReleaseComObject(_item);
                _item = null;
            }
        }

        bool HasAttribute(uint attribute)
        {
            uint attributes;
            _item.GetAttributes(attribute, out attributes);
            return (attributes & attribute) != 0;
        }

        static int ReadOffset(List<byte> bytes, int index)
        {
            return BitConverter.ToInt32(bytes.GetRange(4 + index * 4, 4).ToArray(), 0);
        }

        /// <summary>
        /// The size of the ID list at offset: its items (each led by its 2-byte size) and the
        /// 2-byte zero that ends it.
        /// </summary>
        static int IDListSize(List<byte> bytes, int offset)
        {
            int pos = offset;
            int cb;
            while ((cb = bytes[pos] | (bytes[pos + 1] << 8)) != 0)
            {
                pos += cb;
            }
            return pos + 2 - offset;
        }
    }
}
