using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Interop;
using BulletinBoard.Gadget;

namespace BulletinBoard.Preview
{
	/// <summary>
	/// The SIGDN enumeration identifies the name to retrieve from a Shell item.
	/// </summary>
	public enum SIGDN : uint
	{
		/// <summary>
		/// Returns the display name relative to the parent folder. In UI this name is generally ideal for display to the user.
		/// </summary>
		SIGDN_NORMALDISPLAY = 0x00000000,
		/// <summary>
		/// Returns the parsing name relative to the parent folder. The parsing name can be used with IShellFolder::ParseDisplayName to return an item relative to the parent folder.
		/// </summary>
		SIGDN_PARENTRELATIVEPARSING = 0x80018001,
		/// <summary>
		/// Returns the parsing name relative to the parent folder for the Shell's UI.
		/// If there is an associated address bar parsing name from SIGDN_PARENTRELATIVEPARSING, then this should be returned; otherwise returns the same as SIGDN_PARENTRELATIVEPARSING.
		/// </summary>
		SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8001c001,
		/// <summary>
		/// Returns the full Shell path name to the item.
		/// Unless instructed otherwise, the Shell's name for an item does not necessarily match the file system name.
		/// Pass to and from <b>SHCreateItemFromParsingName()</b>.
		/// </summary>
		SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
		/// <summary>
		/// Returns the path relative to the parent folder in a friendly format as displayed in an address bar.
		/// This name is suitable for parsing during a call to IShellFolder::ParseDisplayName.
		/// </summary>
		SIGDN_PARENTRELATIVEEDITING = 0x80031001,
		/// <summary>
		/// Returns the path relative to the parent folder in a friendly format as displayed in an address bar.
		/// This name is suitable for parsing during a call to IShellFolder::ParseDisplayName.
		/// </summary>
		SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
		/// <summary>
		/// Returns the file system path relative to the parent folder.
		/// </summary>
		SIGDN_FILESYSPATH = 0x80058000,
		/// <summary>
		/// Returns the path as an URL, if available. If not, the method succeeds but gives an empty string as the string out parameter.
		/// Not all items in the Shell namespace have an URL. If an item does not have an URL, GetDisplayName succeeds but gives an empty string as the string out parameter.
		/// </summary>
		SIGDN_URL = 0x80068000
	};

	/// <summary>
	/// The Shell API defines thumbnail retrieval only for Shell natives and for members of 
	/// the Shell namespace. This means that it is not possible to retrieve a thumbnail for 
	/// any other file in the file system.
	/// </summary>
	internal static class ShellNativeMethods
	{
		/// <summary>
		/// PreserveSig false turns a failing HRESULT into a thrown exception, so no error code is
		/// returned.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		internal static extern object SHCreateItemFromParsingName(
			[MarshalAs(UnmanagedType.LPWStr)] string pszPath, 
			IBindCtx pbc, 
			ref Guid riid);

		/// <summary>
		/// Creates a single uninitialized object of the class associated with a specified CLSID.
		/// </summary>
		/// <returns>The CoCreateInstance function returns S_OK on success, or one of the error values listed in the Return Value section of the topic CoGetClassObject. </returns>
		/// <param name="rclsid">The CLSID associated with the data and code that will be used to create the object.</param><param name="pUnkOuter">If NULL, indicates that the object is not being created as part of an aggregate. If non-NULL, pointer to the aggregate object's IUnknown interface (the controlling IUnknown).</param><param name="dwClsContext">Context in which the code that manages the newly created object will run. The values are taken from the enumeration CLSCTX.</param><param name="riid">A reference to the identifier of the interface to be used to communicate with the object.</param>
		[DllImport("Ole32.dll", CharSet = CharSet.Unicode, SetLastError = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		internal static extern object CoCreateInstance(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, uint dwClsContext, ref Guid riid);
	}

	/// <summary>
	/// <para>Allows a preview handler to be initialized with either a data source (IStream) as in IPreviewHandler or an item (IShellItem),</para>
	/// <para>where the item represents the data to be previewed and the basis for any properties and settings for preview.</para>	
	/// </summary>
	[ComImport, Guid("7f73be3f-fb79-493c-a6c7-7ee14e245841"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInitializeWithItem
	{
		/// <summary>
		/// PreserveSig keeps the HRESULT as the return value, so callers must check it instead of
		/// catching an exception.
		/// </summary>
		[PreserveSig]
		int Initialize(
			IShellItem psi, 
			uint grfMode);
	}

	/// <summary>
	/// Allows a handler that operates on a stream to be initialized with an IStream instance. This enables thumbnail handlers to be run in an isolated process.
	/// </summary>
	[ComImport, Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInitializeWithStream
	{
		/// <summary>
		/// Same as above: the HRESULT is returned, not thrown.
		/// </summary>
		[PreserveSig]
		int Initialize(
			IStream pstream, 
			uint grfMode);
	}
}
