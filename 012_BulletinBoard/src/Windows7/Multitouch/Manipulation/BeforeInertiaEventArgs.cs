#region Using //////////////////////////////////////////////////////////////6

using System;
using Windows7.Multitouch;

#endregion

namespace Windows7.Multitouch.Manipulation
{
	/// <summary>
	/// Provides access to the Inertia Processor's BeforeInertia event data
	/// </summary>
	public class BeforeInertiaEventArgs : EventArgs
	{
		/// <summary>
		/// If this property is set to true in the BeforeInertia event handler, the rest of the inertia processing will be cancelled.
		/// </summary>
		public bool CancelInertia;
	}
}
