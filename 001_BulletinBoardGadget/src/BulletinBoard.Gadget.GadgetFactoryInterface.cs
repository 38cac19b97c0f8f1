/*
 * Declares the contracts between the board host and gadget factories. A factory builds new gadgets
 * or rebuilds them from XML with their storage. Optional interfaces add archiving of associated
 * files and conversion of older settings. Internal interfaces expose host services to built-in
 * gadgets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BulletinBoard.Gadget
{
	public interface IGadgetInternal
	{
		void SetEditable( bool editable );

		bool IsBottomMost();
	}
	
	public interface IBulletinBoardInternal
	{
		bool IsEditting();
		void SetTopMost( bool topMost );
		void ShowGarlaLin();
		void SetForegroundWindow();
		string GetUserSettingsDirectory();
		void ShowPinOnGadget( IGadget gadget, bool show );
		void ShowHelp();
		bool IsVega();
		bool IsVegaHome();
		void LoadResourceString( object target, string resourceId );
		void PinItLoaded(object richTextBox);

		void AddMarketPlaceBoard(string name, BitmapSource buttonIcon, IGadget gadget);
	}

	public interface IGadgetFactory
	{
		IGadget CreateGadget( double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter );

		string GetDisplayName();
		string GetGadgetClassName();

		FrameworkElement GetGadgetImage();

		/// <summary>
		/// Takes the same XElement and IGadgetStorage pair as IGadget.Serialize, plus a width and
		/// height.
		/// </summary>
		IGadget Deserialize( XElement xmlElement, IGadgetStorage storage, double width, double height );
		
		void OnDisplay( IBulletinBoard board );

		bool IsAvailable();
	}

	public interface IGadgetFactoryArchive
	{
		string[] GetAssociatedFiles( XElement xmlElement, IGadgetStorage storage );
		/// <summary>
		/// Archive and restore each return a success flag and take a string-to-string dictionary of
		/// files alongside the XML and the storage.
		/// </summary>
		bool ArchiveGadget( XElement xmlElement, IGadgetStorage storage, System.Collections.Generic.Dictionary<string, string> archivedFiles );
		bool RestoreGadget( XElement xmlElement, IGadgetStorage storage, System.Collections.Generic.Dictionary<string, string> restoredFiles );
	}

	public interface IGadgetFactoryConverterV2
	{
		void ConvertSettingForV2(XElement xmlElement, string originalXmlPath, IGadgetStorage storage);
	}
}
