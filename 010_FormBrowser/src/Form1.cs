using System;
using System.Windows.Forms;

using System.Security.Cryptography;

namespace FormBrowser
{
    /// <summary>
    /// Field order and types follow the Win32 COPYDATASTRUCT layout passed with WM_COPYDATA;
    /// reordering or resizing fields breaks marshaling across processes.
    /// </summary>
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    // The messages exchanged with the owner are EmbeddedBrowser.Req (003), in the order of the
    // former TMSP_MSG_* codes; webForm reads them with Interop's COPYDATASTRUCT.
    static class Program
    {
        /// <summary>
        /// FormBrowser.exe x y width height url [owner]: shows the borderless browser at x, y with
        /// that size and opens url, which is also its home page. The page is zoomed against that
        /// first size when the owner later resizes the browser. owner is the decimal handle of the
        /// window that receives its reports; without it, the first message from the owner tells it.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            int x = int.Parse(args[0]);
            int y = int.Parse(args[1]);
            int w = int.Parse(args[2]);
            int h = int.Parse(args[3]);
            webForm form = new webForm(x, y, w, h);
            form.Url = args[4];
            form.BrowserWidth = w;
            form.BrowserHeight = h;
            if (args.Length > 5)
            {
                form.Ownerhandle = new IntPtr(long.Parse(args[5]));
            }
            form.myFormBrowser.Navigate(form.Url);

            Application.Run(form);
        }
    }
}
