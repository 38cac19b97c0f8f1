using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Windows.Forms;

namespace WebThumbnailHelperProcess
{
	/// <summary>
	/// The helper program of the web-link gadget, started by it as
	/// "WebThumbnailHelperProcess.exe &lt;service name&gt;". It serves a WebRendererService at
	/// ipc://WebThumbnailServer_&lt;service name&gt;/WebRendererService, for the current user only,
	/// until the gadget cancels it or stops listening.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main( string[] args )
		{
			string servicename = args[0];

			BinaryServerFormatterSinkProvider serverprov = new BinaryServerFormatterSinkProvider();
			serverprov.TypeFilterLevel = TypeFilterLevel.Low;
			BinaryClientFormatterSinkProvider clientprov = new BinaryClientFormatterSinkProvider();

			IDictionary prop = new Hashtable();
			prop["name"] = String.Format( "ipc {0}", servicename );
			prop["portName"] = String.Format( "WebThumbnailServer_{0}", servicename );
			prop["authorizedGroup"] = WindowsIdentity.GetCurrent().Name;
			ChannelServices.RegisterChannel( new IpcChannel( prop, clientprov, serverprov ), false );

			// Created here, so that the page renders on this thread's message loop.
			WebRendererService service = new WebRendererService();
			RemotingServices.Marshal( service, "WebRendererService", typeof( WebRendererService ) );

			Application.Run();
		}
	}
}
