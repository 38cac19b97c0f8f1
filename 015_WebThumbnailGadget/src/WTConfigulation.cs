using Microsoft.Win32;

namespace WebThumbnailGadget
{
	/// <summary>
	/// Settings of the thumbnail rendering, shared process-wide; the first Load sets the defaults
	/// and reads the registry, later calls change nothing.
	/// </summary>
	public class WTConfigulation
	{
		private static bool loaded;

		// Helper programs that may render at the same time.
		public static int MaxServeres;

		// Seconds a gadget waits for its turn to start a helper program.
		public static int ServerSemaphoreTimeout;

		// Seconds a helper program may stay silent before the gadget gives it up.
		public static int ServerConnectTimeout;

		public static void Load()
		{
			if ( loaded )
			{
				return;
			}
			loaded = true;

			MaxServeres = 2;
			ServerSemaphoreTimeout = 60;
			ServerConnectTimeout = 30;

			RegistryKey reg = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\SOLVIMEX\BulletinBoard\WebThumbnail" );
			// Without the key, all defaults stay in effect.
			if ( reg == null ) return;

			using ( reg )
			{
				MaxServeres = (int)reg.GetValue( "MaxServers", MaxServeres );
				ServerSemaphoreTimeout = (int)reg.GetValue( "ServerSemaphoreTimeout", ServerSemaphoreTimeout );
				ServerConnectTimeout = (int)reg.GetValue( "ServerConnectTimeout", ServerConnectTimeout );
			}
		}
	}
}
