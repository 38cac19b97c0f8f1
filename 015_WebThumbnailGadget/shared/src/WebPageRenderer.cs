using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WebThumbnailHelperProcess;

namespace WebThumbnailHelper
{
	/// <summary>
	/// Renders a page with the IE WebBrowser control in the helper program and reports the title,
	/// the progress and a thumbnail of the page to the gadget. All of its work runs on the thread
	/// that created it, which must run a message loop (Application.Run); the gadget's calls
	/// arrive on remoting threads and are handed to that thread.
	/// </summary>
	public class WebPageRenderer
	{
		// The browser lays the page out at this size; the thumbnail is the page scaled down.
		private const int PageWidth = 1024;
		private const int PageHeight = 768;
		private const int ThumbnailWidth = 256;
		private const int ThumbnailHeight = 192;

		private Control _invoker;
		private WebBrowser _browser;
		private IWebRendererNotify _notify;

		public WebPageRenderer()
		{
			_invoker = new Control();
			// The handle ties the control to this thread, so BeginInvoke runs there.
			IntPtr handle = _invoker.Handle;
		}

		public void Render( string url, IWebRendererNotify notify )
		{
			_invoker.BeginInvoke( new MethodInvoker( delegate { Navigate( url, notify ); } ) );
		}

		/// <summary>
		/// Stops the browser and ends the message loop, which ends the helper program.
		/// </summary>
		public void Quit()
		{
			_invoker.BeginInvoke( new MethodInvoker( Close ) );
		}

		private void Navigate( string url, IWebRendererNotify notify )
		{
			_notify = notify;
			if ( _browser == null )
			{
				_browser = new WebBrowser();
				_browser.ScrollBarsEnabled = false;
				_browser.ScriptErrorsSuppressed = true;
				_browser.Size = new Size( PageWidth, PageHeight );
				_browser.DocumentTitleChanged += new EventHandler( browser_DocumentTitleChanged );
				_browser.ProgressChanged += new WebBrowserProgressChangedEventHandler( browser_ProgressChanged );
				_browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler( browser_DocumentCompleted );
			}

			_browser.Navigate( url );
			Notify( delegate { _notify.OnWebRendererStateChanged( State.NAVIGATING ); } );
		}

		private void Close()
		{
			if ( _browser != null )
			{
				_browser.Stop();
				_browser.Dispose();
				_browser = null;
			}
			Application.ExitThread();
		}

		private void browser_DocumentTitleChanged( object sender, EventArgs e )
		{
			string title = _browser.DocumentTitle;
			Notify( delegate { _notify.OnWebRendererTitle( title ); } );
		}

		private void browser_ProgressChanged( object sender, WebBrowserProgressChangedEventArgs e )
		{
			if ( 0 < e.MaximumProgress )
			{
				int permil = (int)Math.Min( 1000, e.CurrentProgress * 1000 / e.MaximumProgress );
				Notify( delegate { _notify.OnWebRendererProgress( permil ); } );
			}
		}

		private void browser_DocumentCompleted( object sender, WebBrowserDocumentCompletedEventArgs e )
		{
			// Each frame completes on its own; the page is done when the browser says so.
			if ( _browser.ReadyState != WebBrowserReadyState.Complete )
			{
				return;
			}

			try
			{
				SendThumbnail();
			}
			catch ( Exception ex )
			{
				// A page that cannot be drawn leaves the gadget its icon; the page is still done.
				Debug.WriteLine( ex );
			}
			Notify( delegate { _notify.OnWebRendererStateChanged( State.COMPLETE ); } );
			Notify( delegate { _notify.OnWebRendererComplete(); } );
		}

		private void SendThumbnail()
		{
			using ( Bitmap page = new Bitmap( PageWidth, PageHeight, PixelFormat.Format24bppRgb ) )
			using ( Bitmap thumbnail = new Bitmap( ThumbnailWidth, ThumbnailHeight, PixelFormat.Format24bppRgb ) )
			{
				_browser.DrawToBitmap( page, new Rectangle( 0, 0, PageWidth, PageHeight ) );
				using ( Graphics g = Graphics.FromImage( thumbnail ) )
				{
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.DrawImage( page, 0, 0, ThumbnailWidth, ThumbnailHeight );
				}

				// Format24bppRgb keeps its pixels in blue, green, red order, as the gadget reads them.
				BitmapData bits = thumbnail.LockBits( new Rectangle( 0, 0, ThumbnailWidth, ThumbnailHeight ), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb );
				int stride = bits.Stride;
				byte[] data = new byte[stride * ThumbnailHeight];
				Marshal.Copy( bits.Scan0, data, 0, data.Length );
				thumbnail.UnlockBits( bits );

				Notify( delegate { _notify.OnWebRendererUpdate( ThumbnailWidth, ThumbnailHeight, stride, data ); } );
			}
		}

		/// <summary>
		/// A call that fails means the gadget no longer listens (it closed, or its board did):
		/// the helper program ends.
		/// </summary>
		private void Notify( MethodInvoker call )
		{
			try
			{
				call();
			}
			catch ( Exception ex )
			{
				Debug.WriteLine( ex );
				Close();
			}
		}
	}
}
