/*
 * Displays a note by navigating the extended browser to a path, and its navigation and new-window
 * handlers open any other URL with Process.Start and cancel it in the browser. ShowNote stores the
 * path before navigating, so the handlers can tell the note itself from links inside it.
 */
using System.Windows.Forms;
using System.Diagnostics;
using ExtendedBrowser;

namespace EvernoteLib
{
    public class NoteViewer : ExtendedWebBrowser
    {
        private string _path;

        public NoteViewer()
            : base()
        {
        }

        public void ShowNote(string path)
        {
            _path = path;
            this.Navigate(path);
        }

        public string NotePath { get { return _path; } }

        private void NoteViewer_ExtendedNewWindow(object sender, WebBrowserExtendedNavigatingEventArgs e)
        {
            MyDebug.WriteLine("NoteViewer_ExtendedNewWindow [{0}] -> [{1}]", Url, e.Url);
            // The comparison ignores case, so a URL that differs from the stored path only in
            // letter case stays in the viewer.
            if (string.Compare(e.Url, _path, true) != 0)
            {
                Process.Start(e.Url);
                e.Cancel = true;
            }
        }

        private void NoteViewer_ExtendedNavigating(object sender, WebBrowserExtendedNavigatingEventArgs e)
        {
            MyDebug.WriteLine("NoteViewer_ExtendedNavigating [{0}] -> [{1}]", Url, e.Url);
            if (string.Compare(e.Url, _path, true) != 0)
            {
                Process.Start(e.Url);
                e.Cancel = true;
            }
        }
    }
}
