using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.Preview
{
    /// <summary>
    /// A shell item. Declared up to the last method used, in vtable order.
    /// </summary>
    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        void BindToHandler(IntPtr bindCtx, ref Guid handler, ref Guid riid, out IntPtr ppv);
        void GetParent(out IShellItem parent);
        void GetDisplayName(SIGDN sigdnName, out IntPtr name);
        void GetAttributes(uint mask, out uint attributes);
    }

    /// <summary>
    /// The shell's preview handler. Declared up to the last method used, in vtable order.
    /// </summary>
    [ComImport, Guid("8895b1c6-b41f-4c1c-a562-0d564250836f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandler
    {
        void SetWindow(IntPtr hwnd, ref RECT rect);
        void SetRect(ref RECT rect);
        void DoPreview();
        void Unload();
    }

    [ComImport, Guid("00000114-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        void GetWindow(out IntPtr hwnd);
    }

    [ComImport, Guid("196bf9a5-b346-4ef0-aa1e-5dcdb76768b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPreviewHandlerVisuals
    {
        /// <summary>
        /// color is a COLORREF (0x00BBGGRR).
        /// </summary>
        void SetBackgroundColor(int color);
    }

    /// <summary>
    /// Finds, creates and initializes the shell preview handler registered for a file type. The
    /// handlers run out of process (the shell's preview host). One preview is up at a time: the
    /// item or stream a handler was initialized with is kept until ReleaseInitializer.
    /// </summary>
    public static class PreviewHandlerManager
    {
        const uint ASSOCF_INIT_DEFAULTTOSTAR = 0x4;
        const uint ASSOCSTR_SHELLEXTENSION = 16;
        const uint CLSCTX_LOCAL_SERVER = 0x4;
        const uint STGM_READ = 0x0;
        const uint STGM_SHARE_DENY_NONE = 0x40;
        const string PREVIEW_HANDLER_SHELLEX = "{8895b1c6-b41f-4c1c-a562-0d564250836f}";
        static readonly Guid EXCEL_PREVIEW_HANDLER = new Guid("00020827-0000-0000-C000-000000000046");

        static object _initializer;

        public static bool HasPreviewHandler(string path)
        {
            return GetPreviewHandlerClsid(path) != Guid.Empty;
        }

        /// <summary>
        /// Null when the file type has no preview handler.
        /// </summary>
        public static IPreviewHandler CreatePreviewHandler(string path)
        {
            Guid clsid = GetPreviewHandlerClsid(path);
            if (clsid == Guid.Empty)
            {
                return null;
            }
            Guid iid = typeof(IPreviewHandler).GUID;
            return (IPreviewHandler)ShellNativeMethods.CoCreateInstance(ref clsid, null, CLSCTX_LOCAL_SERVER, ref iid);
        }

        public static bool IsExcelPreviewHandler(string path)
        {
            return GetPreviewHandlerClsid(path) == EXCEL_PREVIEW_HANDLER;
        }

        /// <summary>
        /// Hands the file to the handler as a shell item, or else as a stream.
        /// </summary>
        public static bool InitializePreviewHandler(IPreviewHandler handler, string path)
        {
            ReleaseInitializer();
            var withItem = handler as IInitializeWithItem;
            if (withItem != null)
            {
                Guid iid = typeof(IShellItem).GUID;
                var item = (IShellItem)ShellNativeMethods.SHCreateItemFromParsingName(path, null, ref iid);
                _initializer = item;
                return withItem.Initialize(item, STGM_READ) == 0;
            }
            var withStream = handler as IInitializeWithStream;
            if (withStream != null)
            {
                IStream stream;
                NativeMethods.SHCreateStreamOnFileEx(path, STGM_READ | STGM_SHARE_DENY_NONE, 0, false, null, out stream);
                _initializer = stream;
                return withStream.Initialize(stream, STGM_READ) == 0;
            }
            return false;
        }

        public static void ReleaseInitializer()
        {
            if (_initializer != null)
            {
                Marshal.ReleaseComObject(_initializer);
                _initializer = null;
            }
        }

        static Guid GetPreviewHandlerClsid(string path)
        {
            string extension = System.IO.Path.GetExtension(path);
            if (string.IsNullOrEmpty(extension))
            {
                return Guid.Empty;
            }
            var clsid = new StringBuilder(64);
            uint length = (uint)clsid.Capacity;
            if (NativeMethods.AssocQueryString(ASSOCF_INIT_DEFAULTTOSTAR, ASSOCSTR_SHELLEXTENSION, extension,
                PREVIEW_HANDLER_SHELLEX, clsid, ref length) != 0)
            {
                return Guid.Empty;
            }
            Guid guid;
            return Guid.TryParse(clsid.ToString(), out guid) ? guid : Guid.Empty;
        }
    }
}
