/*
 * Turns a note's HTML file into a PNG thumbnail by loading it in a WinForms WebBrowser and drawing
 * its view into a bitmap. CreateThumbnail queues a request and starts a single STA background
 * thread when none is running. That thread takes requests one by one and reuses one browser for
 * all of them. When the queue is empty it disposes the browser and ends. _queue doubles as the
 * lock for the queue, _current and _thread, so IsQueued and CreateThumbnail see a state consistent
 * with the worker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace EvernoteLib
{
    /// <summary>
    /// Renders note.html files to PNG thumbnails, one at a time, on a thread of its own that hosts
    /// an IE browser control (Windows only). Each request ends with a call of its done callback,
    /// true when the image was written.
    /// </summary>
    class NoteThumbnail
    {
        public class ThumbnailParam
        {
            public NoteCache Note { get; set; }
            public string ThumbnailPath { get; set; }
            internal string HtmlPath { get; set; }
            internal int Width { get; set; }
            internal int Height { get; set; }
            internal Action<NoteThumbnail, ThumbnailParam, bool> Done { get; set; }
        }

        [ComImport, Guid("0000010d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IViewObject
        {
            /// <summary>
            /// PreserveSig makes Draw return its HRESULT instead of throwing, and Render checks it.
            /// </summary>
            [PreserveSig]
            int Draw(uint dwDrawAspect, int lindex, IntPtr pvAspect, IntPtr ptd, IntPtr hdcTargetDev, IntPtr hdcDraw,
                ref RECTL lprcBounds, IntPtr lprcWBounds, IntPtr pfnContinue, int dwContinue);
        }

        /// <summary>
        /// Sequential layout keeps the four ints in the order the native rectangle expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECTL
        {
            public int left, top, right, bottom;
        }

        /// <summary>
        /// Pages are laid out at this width whatever the thumbnail size, then scaled down.
        /// </summary>
        private const int BROWSER_WIDTH = 800;
        private const int LOAD_TIMEOUT_MS = 30000;

        private readonly Queue<ThumbnailParam> _queue = new Queue<ThumbnailParam>();
        private ThumbnailParam _current;
        private Thread _thread;

        public bool IsQueued(NoteCache note)
        {
            lock (_queue)
            {
                // A note whose request is being rendered is reported as queued too.
                return (_current != null && _current.Note == note) || _queue.Any(p => p.Note == note);
            }
        }

        public int GetQueueCount()
        {
            lock (_queue)
            {
                return _queue.Count;
            }
        }

        public void CreateThumbnail(NoteCache note, string htmlPath, string thumbnailPath, int width, int height,
            Action<NoteThumbnail, ThumbnailParam, bool> done)
        {
            lock (_queue)
            {
                _queue.Enqueue(new ThumbnailParam { Note = note, ThumbnailPath = thumbnailPath, HtmlPath = htmlPath, Width = width, Height = height, Done = done });
                // This is checked under the same lock in which ThreadProc clears _thread before
                // exiting, so a queued request always has a thread to take it.
                if (_thread == null)
                {
                    _thread = new Thread(ThreadProc);
                    _thread.IsBackground = true;
                    // The WebBrowser ActiveX control needs a single-threaded apartment. Being a
                    // background thread, it does not keep the process alive.
                    _thread.SetApartmentState(ApartmentState.STA);
                    _thread.Start();
                }
            }
        }

        private void ThreadProc()
        {
            WebBrowser browser = null;
            while (true)
            {
                ThumbnailParam param;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _current = null;
                        // Clearing _thread inside the lock lets the next CreateThumbnail start a
                        // fresh worker.
                        _thread = null;
                        break;
                    }
                    param = _current = _queue.Dequeue();
                }

                bool result = false;
                try
                {
                    if (browser == null)
                    {
                        // The browser is created on this thread on first use and reused for every
                        // later request.
                        browser = new WebBrowser();
                        browser.ScrollBarsEnabled = false;
                        browser.ScriptErrorsSuppressed = true;
                    }
                    Render(browser, param);
                    result = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including a load timeout, is logged and reported as false, and
                    // the loop goes on with the next request.
                    MyDebug.WriteLine(ex);
                }
                // Done runs on the worker thread, outside the lock.
                param.Done(this, param, result);
            }

            if (browser != null)
            {
                browser.Dispose();
            }
        }

        /// <summary>
        /// Loads the page at a fixed width, draws its top square through IViewObject::Draw and
        /// scales it to the requested size.
        /// </summary>
        private void Render(WebBrowser browser, ThumbnailParam param)
        {
            // The browser keeps the thumbnail's aspect ratio at the fixed width: a 200x150
            // thumbnail gives an 800x600 browser. A Width of 0 throws, which ends that request as
            // failed.
            browser.Size = new Size(BROWSER_WIDTH, BROWSER_WIDTH * param.Height / param.Width);
            browser.Navigate(new Uri(param.HtmlPath));

            DateTime limit = DateTime.Now.AddMilliseconds(LOAD_TIMEOUT_MS);
            // DoEvents pumps this thread's messages so the page can load, and the 10 ms sleep
            // slows the polling loop.
            while (browser.ReadyState != WebBrowserReadyState.Complete)
            {
                if (DateTime.Now > limit) throw new TimeoutException("Thumbnail: page not loaded " + param.HtmlPath);
                Application.DoEvents();
                Thread.Sleep(10);
            }

            using (var page = new Bitmap(browser.Width, browser.Height))
            {
                using (var g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    // The page is drawn onto the bitmap through its device context, which must be
                    // released before the Graphics is used or disposed.
                    IntPtr hdc = g.GetHdc();
                    try
                    {
                        var bounds = new RECTL { left = 0, top = 0, right = page.Width, bottom = page.Height };
                        var view = (IViewObject)browser.Document.DomDocument;
                        // A failing HRESULT becomes an exception.
                        Marshal.ThrowExceptionForHR(view.Draw((uint)DVASPECT.DVASPECT_CONTENT, -1, IntPtr.Zero, IntPtr.Zero,
                            IntPtr.Zero, hdc, ref bounds, IntPtr.Zero, IntPtr.Zero, 0));
                    }
                    finally
                    {
                        g.ReleaseHdc(hdc);
                    }
                }

                using (var thumbnail = new Bitmap(param.Width, param.Height))
                using (var g = Graphics.FromImage(thumbnail))
                {
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    // The whole browser-sized image is scaled to the requested size. Because the
                    // ratio matches, nothing is cropped beyond the rounding of the height.
                    g.DrawImage(page, 0, 0, param.Width, param.Height);
                    thumbnail.Save(param.ThumbnailPath, ImageFormat.Png);
                }
            }
        }
    }
}
