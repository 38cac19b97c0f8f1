using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace BulletinBoard.ApiAccessor
{
    /// <summary>
    /// A shortcut (.lnk) file loaded through the shell's IShellLink.
    /// </summary>
    public class ShellLink : IDisposable
    {
        const int STGM_READ = 0;
        const int INFOTIPSIZE = 1024;

        IShellLinkW _link;

        ShellLink(IShellLinkW link)
        {
            _link = link;
        }

        public static ShellLink FromPath(string path)
        {
            var link = (IShellLinkW)new CShellLink();
            ((IPersistFile)link).Load(path, STGM_READ);
            return new ShellLink(link);
        }

        /// <summary>
        /// The target's path; empty for a target that is not a file (a shell folder, a URL...).
        /// </summary>
        public string GetLinkTarget()
        {
            var path = new StringBuilder(NativeMethods.MAX_PATH);
            _link.GetPath(path, path.Capacity, IntPtr.Zero, 0);
            return path.ToString();
        }

        public string GetDescription()
        {
            var description = new StringBuilder(INFOTIPSIZE);
            _link.GetDescription(description, description.Capacity);
            return description.ToString();
        }

        public void Dispose()
        {
            if (_link != null)
            {
                Marshal.ReleaseComObject(_link);
                _link = null;
            }
        }

        [ComImport, Guid("00021401-0000-0000-C000-000000000046"), ClassInterface(ClassInterfaceType.None)]
        class CShellLink
        {
        }

        /// <summary>
        /// Declared up to the last method used, in vtable order.
        /// </summary>
        [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IShellLinkW
        {
            void GetPath([MarshalAs(UnmanagedType.LPWStr)] StringBuilder file, int maxPath, IntPtr findData, uint flags);
            void GetIDList(out IntPtr pidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int maxName);
        }
    }
}
