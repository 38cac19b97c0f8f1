using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// A window handle, as the handle of the host window the helper reports to.
/// </summary>
struct HWND__
{
    public int unused;
}

/// <summary>
/// The web-slice helper program. LanteRix's TosWebSliceHelper.BrowserWindowHost starts it as
///     TosWebSlice32.exe &lt;host window&gt; &lt;width&gt; &lt;height&gt; &lt;url&gt;
/// with the size at 96 DPI. It loads the page in a browser window, hands that window to the host
/// (which puts it into its own window) and reports by WM_COPYDATA to the host window:
///     1 created    &lt;browser window&gt;\n&lt;command window&gt;
///     2 completed  &lt;1|0 downloaded&gt;\n&lt;1|0 zoomed&gt;\n&lt;url&gt;
/// Its command window takes from the host:
///     1 reload     &lt;width&gt;\n&lt;height&gt;\n&lt;url&gt;
///     2 destroy    (ends the program)
/// </summary>
partial class Browser
{
    private const int WM_COPYDATA = 0x004A;
    private const uint CD_CREATED = 1;
    private const uint CD_COMPLETED = 2;
    private const uint CD_RELOAD = 1;
    private const uint CD_DESTROY = 2;

    private CommandWindow _commandWindow;

    [STAThread]
    static unsafe int Main(string[] args)
    {
        if (args.Length < 4)
        {
            return 1;
        }
        _browser = new Browser();
        _browser._HelperWnd = (HWND__*)new IntPtr(long.Parse(args[0], CultureInfo.InvariantCulture)).ToPointer();
        _browser._commandWindow = new CommandWindow();
        _browser.Open(int.Parse(args[1], CultureInfo.InvariantCulture), int.Parse(args[2], CultureInfo.InvariantCulture), args[3]);
        Application.Run();
        return 0;
    }

    /// <summary>
    /// Loads url in a new browser window of width x height at 96 DPI. The window and the page are
    /// scaled as the screen is, so the page looks as it does at 96 DPI.
    /// </summary>
    private void Open(int width, int height, string url)
    {
        float dpi;
        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
        {
            dpi = g.DpiX;
        }
        SetSizeOf96DPI(width, height);
        IntPtr hwnd = CreateWebBrowser((int)(width * dpi / 96), (int)(height * dpi / 96), url, (int)(dpi * 100 / 96));
        Report(CD_CREATED, hwnd.ToInt64().ToString(CultureInfo.InvariantCulture),
            _commandWindow.Handle.ToInt64().ToString(CultureInfo.InvariantCulture));
    }

    private unsafe void Report(uint code, params string[] fields)
    {
        Interop.SendCopyDataStrings(new IntPtr(_HelperWnd), _commandWindow.Handle, code, fields);
    }

    public void webBrowser_DocumentComplete(object sender, WebBrowserDocumentCompletedEventArgs e)
    {
        Debug.WriteLine(String.Format("DocumentComplete: [{0}] download [{1}] scale [{2}]", CompletedUri, DownloadResult, IsScalingSuccess));
        Report(CD_COMPLETED, DownloadResult ? "1" : "0", IsScalingSuccess ? "1" : "0", CompletedUri);
    }

    /// <summary>
    /// Links followed in the slice open in the user's own browser.
    /// </summary>
    public void OpenNewDefaultWebBrowser(string url)
    {
        Process.Start(url);
    }

    /// <summary>
    /// Appends a declaration to an element's inline style.
    /// </summary>
    internal static string AppendStyle(string style, string declaration)
    {
        if (!string.IsNullOrEmpty(style) && !style.TrimEnd().EndsWith(";"))
        {
            style += ";";
        }
        return style + declaration;
    }

    /// <summary>
    /// The description of the first item of an RSS feed, or null when the document is no feed.
    /// </summary>
    internal static System.Xml.XmlNode SelectRssDescription(System.Xml.XmlDocument doc)
    {
        return doc.SelectSingleNode("rss/channel/item/description");
    }

    /// <summary>
    /// The message-only window the host sends its commands to.
    /// </summary>
    private class CommandWindow : NativeWindow
    {
        public CommandWindow()
        {
            CreateParams cp = new CreateParams();
            cp.Parent = new IntPtr(-3);     // HWND_MESSAGE
            CreateHandle(cp);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                Interop.COPYDATASTRUCT cd = (Interop.COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(Interop.COPYDATASTRUCT));
                string[] fields = Marshal.PtrToStringUni(cd.lpData).Split('\n');
                Browser browser = GetInstance();
                if (cd.dwData.ToUInt64() == CD_RELOAD)
                {
                    browser.Open(int.Parse(fields[0], CultureInfo.InvariantCulture), int.Parse(fields[1], CultureInfo.InvariantCulture), fields[2]);
                }
                else if (cd.dwData.ToUInt64() == CD_DESTROY)
                {
                    browser.DisposeBrowser();
                    Application.ExitThread();
                }
                m.Result = new IntPtr(1);
                return;
            }
            base.WndProc(ref m);
        }
    }
}
