using System;
using WebThumbnailHelper;

namespace WebThumbnailHelperProcess
{
	/// <summary>
	/// What the helper program reports while it renders a page.
	/// </summary>
	public enum State
	{
		NAVIGATING,
		COMPLETE
	}

	/// <summary>
	/// The calls the helper program makes back to the gadget while it renders a page.
	/// </summary>
	public interface IWebRendererNotify
	{
		void OnWebRendererTitle( string title );

		/// <summary>
		/// data holds height rows of stride bytes, 24 bits per pixel in blue, green, red order.
		/// </summary>
		void OnWebRendererUpdate( int width, int height, int stride, byte[] data );

		void OnWebRendererComplete();

		/// <summary>
		/// permil runs from 0 to 1000.
		/// </summary>
		void OnWebRendererProgress( int permil );

		void OnWebRendererStateChanged( State state );
	}

	/// <summary>
	/// Lives in the gadget's process, marshaled on its IPC channel; the helper program calls it
	/// and it hands each call on to the gadget.
	/// </summary>
	public class WebRendererReceiver : MarshalByRefObject, IWebRendererNotify
	{
		private IWebRendererNotify _notify;

		public WebRendererReceiver( IWebRendererNotify notify )
		{
			_notify = notify;
		}

		public void SetNotify( IWebRendererNotify notify )
		{
			_notify = notify;
		}

		public void OnWebRendererTitle( string title )
		{
			_notify.OnWebRendererTitle( title );
		}

		public void OnWebRendererUpdate( int width, int height, int stride, byte[] data )
		{
			_notify.OnWebRendererUpdate( width, height, stride, data );
		}

		public void OnWebRendererComplete()
		{
			_notify.OnWebRendererComplete();
		}

		public void OnWebRendererProgress( int permil )
		{
			_notify.OnWebRendererProgress( permil );
		}

		public void OnWebRendererStateChanged( State state )
		{
			_notify.OnWebRendererStateChanged( state );
		}
	}

	/// <summary>
	/// Lives in the helper program, marshaled as "WebRendererService" on its channel
	/// (ipc://WebThumbnailServer_&lt;service name&gt;); the gadget calls it through a proxy.
	/// Create it on the helper's UI thread, which runs the message loop the browser needs.
	/// </summary>
	public class WebRendererService : MarshalByRefObject
	{
		private WebPageRenderer _renderer;

		public WebRendererService()
		{
			_renderer = new WebPageRenderer();
		}

		/// <summary>
		/// Renders url and reports to the WebRendererReceiver at receiverUri.
		/// </summary>
		public void RenderURL( string url, string receiverUri )
		{
			IWebRendererNotify receiver = (IWebRendererNotify)Activator.GetObject( typeof( WebRendererReceiver ), receiverUri );
			_renderer.Render( url, receiver );
		}

		/// <summary>
		/// Stops rendering and ends the helper program.
		/// </summary>
		public void Cancel()
		{
			_renderer.Quit();
		}
	}
}

namespace WebThumbnailShared
{
	/// <summary>
	/// The namespace of this assembly, which the gadget's factory imports; the shared types
	/// themselves stand in WebThumbnailHelperProcess and WebThumbnailHelper, and a namespace only
	/// reaches another assembly through a type.
	/// </summary>
	internal static class NamespaceDoc
	{
	}
}
