// SCAFFOLDING of the Windows layer that another helper writes for real (issue 4): only the
// declarations 012's files need, every body throws. The coordinator deletes this file when the
// real types land.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace BulletinBoard.ApiAccessor
{
	public static class ApiHelper
	{
		public static string GetMUIPath(string path) { throw new NotImplementedException("scaffold"); }
		public static List<MonitorInfo> GetMonitorInfoList() { throw new NotImplementedException("scaffold"); }
		public static string GetUrlFromUrlFile(string path) { throw new NotImplementedException("scaffold"); }
		public static int RegisterAppBarMessage(IntPtr hwnd) { throw new NotImplementedException("scaffold"); }
		public static void UnregisterAppBarMessage(IntPtr hwnd) { throw new NotImplementedException("scaffold"); }
		public static int RegisterBeginRotationMessage() { throw new NotImplementedException("scaffold"); }
		public static void SetForegroundWindowAbsolute(IntPtr hwnd) { throw new NotImplementedException("scaffold"); }
		public static void ShellExecuteFile(string path, string verb) { throw new NotImplementedException("scaffold"); }
		public static void ShellExecuteItemIdList(List<byte> idList) { throw new NotImplementedException("scaffold"); }
		public static System.Drawing.Bitmap WindowBlt(IntPtr hwnd) { throw new NotImplementedException("scaffold"); }
	}

	public class MonitorInfo
	{
		public Rect monitor;
		public Rect work;
	}

	public struct RECT
	{
		public int left, top, right, bottom;
		public RECT(Rect rect) { throw new NotImplementedException("scaffold"); }
	}

	public class ShellItem : IDisposable
	{
		public static ShellItem FromPath(string path) { throw new NotImplementedException("scaffold"); }
		public static ShellItem FromItemIdList(List<byte> idList) { throw new NotImplementedException("scaffold"); }
		public static List<List<byte>> ParseIDListArray(List<byte> bytes) { throw new NotImplementedException("scaffold"); }
		public static string GetPathFromIDList(List<byte> idList) { throw new NotImplementedException("scaffold"); }
		public bool IsLink() { throw new NotImplementedException("scaffold"); }
		public string GetDisplayName() { throw new NotImplementedException("scaffold"); }
		public bool IsFolder() { throw new NotImplementedException("scaffold"); }
		public void Dispose() { throw new NotImplementedException("scaffold"); }
	}

	public class ShellLink : IDisposable
	{
		public static ShellLink FromPath(string path) { throw new NotImplementedException("scaffold"); }
		public string GetLinkTarget() { throw new NotImplementedException("scaffold"); }
		public string GetDescription() { throw new NotImplementedException("scaffold"); }
		public void Dispose() { throw new NotImplementedException("scaffold"); }
	}

	public class ThumbnailBuilder
	{
		public bool CreateImageFactory(string path) { throw new NotImplementedException("scaffold"); }
		public bool CreateImageFactory(List<byte> idList) { throw new NotImplementedException("scaffold"); }
		public void ReleaseImageFactory() { throw new NotImplementedException("scaffold"); }
		public BitmapSource ExtractIconImage(int width, int height) { throw new NotImplementedException("scaffold"); }
		public BitmapSource ExtractThumbnail(int width, int height) { throw new NotImplementedException("scaffold"); }
		public bool ExtractThumbnailToFile(string path, int width, int height) { throw new NotImplementedException("scaffold"); }
		public IntPtr ExtractIconHBITMAP(int width, int height) { throw new NotImplementedException("scaffold"); }
	}
}

namespace BulletinBoard
{
	public static class RegistryHelper
	{
		public static string GetVersion() { throw new NotImplementedException("scaffold"); }
		public static string ReadLocalMachineBulletinBoardString(string key, string defaultValue) { throw new NotImplementedException("scaffold"); }
		public static string ReadCullentUserBulletinBoardString(string key, string defaultValue) { throw new NotImplementedException("scaffold"); }
		public static void WritedBulletinBoardValue(string key, string value) { throw new NotImplementedException("scaffold"); }
	}

	public static class PublicResources
	{
		public static System.Drawing.Icon PinIcon { get { throw new NotImplementedException("scaffold"); } }
		public static System.Drawing.Icon NotifyIcon { get { throw new NotImplementedException("scaffold"); } }
		public static System.Drawing.Icon EvernoteNotifyIcon { get { throw new NotImplementedException("scaffold"); } }
	}
}

namespace BulletinBoard.Vega
{
	public static class VegaSettings
	{
		public static bool IsVega { get { throw new NotImplementedException("scaffold"); } }
		public static bool IsHome { get { throw new NotImplementedException("scaffold"); } }
		public static bool ItemDragBoardSwitch { get { throw new NotImplementedException("scaffold"); } }
		public static int ItemFlickDuration { get { throw new NotImplementedException("scaffold"); } }
		public static Rect PrimaryDisplayRect { get { throw new NotImplementedException("scaffold"); } }
		public static Rect SecondaryDisplayRect { get { throw new NotImplementedException("scaffold"); } }
		public static Int32Rect PrimaryDisplayRectScreen { get { throw new NotImplementedException("scaffold"); } }
		public static Int32Rect SecondaryDisplayRectScreen { get { throw new NotImplementedException("scaffold"); } }
		public static Vector SecondaryToPrimaryDirection() { throw new NotImplementedException("scaffold"); }
		public static void SetupContextMenu(ContextMenu menu) { throw new NotImplementedException("scaffold"); }
		public static void SetupToolColorButton(FrameworkElement button) { throw new NotImplementedException("scaffold"); }
	}
}

namespace BulletinBoard.Input
{
	static class MouseStylusCapture
	{
		public static bool IsStylusCaptured { get { throw new NotImplementedException("scaffold"); } }
		public static void Capture(System.Windows.IInputElement element, bool isMouse) { throw new NotImplementedException("scaffold"); }
		public static void ReleaseCapture(bool isMouse) { throw new NotImplementedException("scaffold"); }
		public static void PushState() { throw new NotImplementedException("scaffold"); }
		public static void PopState() { throw new NotImplementedException("scaffold"); }
		public static void ClearState() { throw new NotImplementedException("scaffold"); }
	}
}

namespace ClippingLib
{
	public class IEUrl
	{
		public IEUrl(int x, int y, IntPtr window) { throw new NotImplementedException("scaffold"); }
		public string GetUrl() { throw new NotImplementedException("scaffold"); }
		public string GetTitle() { throw new NotImplementedException("scaffold"); }
	}

	public static class Capture
	{
		public static Int32Rect GetVirtualScreen() { throw new NotImplementedException("scaffold"); }
		public static BitmapSource CaptureScreen(int x, int y, int width, int height) { throw new NotImplementedException("scaffold"); }
	}
}

namespace BulletinBoard.Preview
{
	public interface IPreviewHandler
	{
		void SetWindow(IntPtr hwnd, ref ApiAccessor.RECT rect);
		void SetRect(ref ApiAccessor.RECT rect);
		void DoPreview();
		void Unload();
	}

	public interface IOleWindow
	{
		void GetWindow(out IntPtr hwnd);
	}

	public interface IPreviewHandlerVisuals
	{
		void SetBackgroundColor(int color);
	}

	public interface IShellItem
	{
	}

	public static class PreviewHandlerManager
	{
		public static bool HasPreviewHandler(string path) { throw new NotImplementedException("scaffold"); }
		public static IPreviewHandler CreatePreviewHandler(string path) { throw new NotImplementedException("scaffold"); }
		public static bool IsExcelPreviewHandler(string path) { throw new NotImplementedException("scaffold"); }
		public static bool InitializePreviewHandler(IPreviewHandler handler, string path) { throw new NotImplementedException("scaffold"); }
		public static void ReleaseInitializer() { throw new NotImplementedException("scaffold"); }
	}
}

namespace BulletinBoard.FileContentDrop
{
	public class FileContentsDropTarget
	{
		public event DroppedByteArrayAvailableHandler DroppedByteArrayAvailable;
		public bool CanDrop(System.Runtime.InteropServices.ComTypes.IDataObject data) { throw new NotImplementedException("scaffold"); }
		public void Drop(System.Windows.IDataObject data) { throw new NotImplementedException("scaffold"); }
	}
}

namespace Windows7Taskbar
{
	public static class Taskbar
	{
		public static bool IsSupported() { throw new NotImplementedException("scaffold"); }
		public static void SetTaskbarOverlayIcon(IntPtr hwnd, System.Drawing.Icon icon, string description) { throw new NotImplementedException("scaffold"); }
	}

	public class BitmapRequestedEventArgs : EventArgs
	{
		public int Width { get { throw new NotImplementedException("scaffold"); } }
		public int Height { get { throw new NotImplementedException("scaffold"); } }
		public IntPtr HBitmap { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public int PreviewOffsetX { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public int PreviewOffsetY { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
	}

	public class TaskbarThumbnailManager
	{
		public TaskbarThumbnailManager(IntPtr hwnd, bool register) { throw new NotImplementedException("scaffold"); }
		public System.Windows.Forms.Form ProxyWindowForm { get { throw new NotImplementedException("scaffold"); } }
		public string Text { get { throw new NotImplementedException("scaffold"); } set { throw new NotImplementedException("scaffold"); } }
		public event EventHandler<BitmapRequestedEventArgs> PeekRequested;
		public event EventHandler<BitmapRequestedEventArgs> ThumbnailRequested;
		public void RegisterTab() { throw new NotImplementedException("scaffold"); }
		public void UnregisterTab() { throw new NotImplementedException("scaffold"); }
		public void SetActive() { throw new NotImplementedException("scaffold"); }
		public void SetTabOrder(TaskbarThumbnailManager after) { throw new NotImplementedException("scaffold"); }
		public void Close() { throw new NotImplementedException("scaffold"); }
		public virtual void InvalidatePreviews() { throw new NotImplementedException("scaffold"); }
		protected virtual void OnSysCommandClose(ref bool handled) { throw new NotImplementedException("scaffold"); }
		protected virtual void OnActivateActive() { throw new NotImplementedException("scaffold"); }
		protected virtual void OnGetIcon() { throw new NotImplementedException("scaffold"); }
	}
}

namespace Windows7.Multitouch.Manipulation
{
	[Flags]
	public enum ProcessorManipulations
	{
		NONE = 0,
		TRANSLATE_X = 0x1,
		TRANSLATE_Y = 0x2,
		SCALE = 0x4,
		ROTATE = 0x8,
		ALL = 0xF
	}

	public class ManipulationDeltaEventArgs : EventArgs
	{
		public float RotationDelta { get { throw new NotImplementedException("scaffold"); } }
		public float ScaleDelta { get { throw new NotImplementedException("scaffold"); } }
		public System.Drawing.SizeF TranslationDelta { get { throw new NotImplementedException("scaffold"); } }
	}

	public class ManipulationProcessor
	{
		public ManipulationProcessor(ProcessorManipulations manipulations) { throw new NotImplementedException("scaffold"); }
		public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
		public void ProcessDown(uint id, System.Drawing.PointF point) { throw new NotImplementedException("scaffold"); }
		public void ProcessMove(uint id, System.Drawing.PointF point) { throw new NotImplementedException("scaffold"); }
		public void ProcessUp(uint id, System.Drawing.PointF point) { throw new NotImplementedException("scaffold"); }
	}
}

namespace Windows7.Multitouch.Interop
{
	static class User32
	{
		public struct POINTS
		{
			public short x, y;
		}

		public struct GESTURENOTIFYSTRUCT
		{
			public int cbSize;
			public uint dwFlags;
			public IntPtr hwndTarget;
			public POINTS ptsLocation;
			public uint dwInstanceID;
		}
	}
}
