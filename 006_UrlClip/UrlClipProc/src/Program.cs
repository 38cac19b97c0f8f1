using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace UrlClipProc
{
    /// <summary>
    /// UrlClipProc.exe "&lt;url&gt;", started by UrlClip.Start when a URL is dropped on an Evernote
    /// board. Loads the page in a WebBrowser and clips it with IxteTo.ClipPage, which starts the
    /// program with /webclip; when the page or the clip fails, starts the program with
    /// /urldropfailed "&lt;url&gt;" instead. Either way the program learns that the drop is over.
    /// </summary>
    static class Program
    {
        public const string PROGRAM_EXE = "AlbeLio.exe";
        public const string ARG_URLDROP_FAILED = "/urldropfailed";
        public const string CLIP_FOLDER = "UrlClip";
        /// <summary>
        /// A page that has not finished loading by then counts as failed.
        /// </summary>
        public const int LOAD_TIMEOUT_MS = 60000;

        private static string _url;
        private static WebBrowser _browser;
        private static Timer _timer;
        private static bool _finished = false;

        [STAThread]
        static void Main ( string[] args )
        {
            _url = args.Length > 0 ? args[0] : "";
            _browser = new WebBrowser ();
            _browser.ScriptErrorsSuppressed = true;
            _browser.DocumentCompleted += Browser_DocumentCompleted;
            _timer = new Timer ();
            _timer.Interval = LOAD_TIMEOUT_MS;
            _timer.Tick += ( sender, e ) => Finish ( false );
            _timer.Start ();
            _browser.Navigate ( _url );
            if ( !_finished )
            {
                Application.Run ();
            }
        }

        private static void Browser_DocumentCompleted ( object sender, WebBrowserDocumentCompletedEventArgs e )
        {
            // Raised once per frame; the page is whole when the browser itself is complete.
            if ( _finished || _browser.ReadyState != WebBrowserReadyState.Complete )
            {
                return;
            }
            // When the page cannot be loaded IE shows its own res:// error page (or about:blank).
            string scheme = _browser.Url.Scheme;
            bool loaded = scheme == Uri.UriSchemeHttp || scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeFile;
            Finish ( loaded && ClipPage () );
        }

        /// <summary>
        /// Clips the loaded page into a folder of its own under the temporary folder.
        /// </summary>
        private static bool ClipPage ()
        {
            string folder = Path.Combine ( Path.GetTempPath (), CLIP_FOLDER, Path.GetRandomFileName () );
            Directory.CreateDirectory ( folder );
            return new IxteTo.IxteTo ().ClipPage ( _browser.Document.DomDocument, folder );
        }

        private static void Finish ( bool clipped )
        {
            if ( _finished )
            {
                return;
            }
            _finished = true;
            _timer.Stop ();
            if ( !clipped )
            {
                // Quotes become %22, as in UrlClip.Start, so the URL stays one argument.
                string program = Path.Combine ( Application.StartupPath, PROGRAM_EXE );
                Process.Start ( program, ARG_URLDROP_FAILED + " \"" + _url.Replace ( "\"", "%22" ) + "\"" );
            }
            Application.ExitThread ();
        }
    }
}
