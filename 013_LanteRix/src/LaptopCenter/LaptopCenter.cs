using System;
using System.Collections;
using System.Xml;

namespace LaptopCenter
{
	/// <summary>
	/// One icon of the Laptop Center launcher, created by an IconFactory and shown in the
	/// LaptopCenterGadget grid.
	/// </summary>
	public interface Icon
	{
		// False hides the icon (its program is not installed).
		bool IsExist();
		string GetCaption();
		// The owner ids of all current message-center notes.
		void ChangeNotify(ArrayList ids);
		// Null shows no tooltip.
		string GetTooltipText();
		void OnDoubleClicked();
		// Name of the registered window message the icon listens to, or null.
		string GetWindowMessageName();
		void OnMessage(IntPtr wParam, IntPtr lParam);
	}

	/// <summary>
	/// Named with its DLL in IconSettings.xml and created by reflection, so an implementation needs
	/// a public parameterless constructor.
	/// </summary>
	public interface IconFactory
	{
		Icon CreateIcon(ILaptopCenter lc, string name, XmlElement xmlelm, string path);
	}

	/// <summary>
	/// The launcher an icon reports its errors to.
	/// </summary>
	public interface ILaptopCenter
	{
		void ShowErrorMessage(string text, string errorInfo, Exception ex);
		void ShowLaunchErrorMessage(string errorInfo, Exception ex);
	}
}
