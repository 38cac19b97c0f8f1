/*
 * Lets the user pick an empty Box.net folder to hold a shared board. Once the logon control
 * reports a logon, the whole account tree is fetched and rebuilt into the tree view, and each
 * TreeViewItem carries its folder XElement in Tag. Selecting an item enables OK and folder
 * creation, and creating a folder fetches the tree again. OnOK reads the selected element, refuses
 * a folder that already holds subfolders or files, and otherwise sets ResultStorage from the auth
 * token and the folder id.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using BulletinBoard.Gadget;
using BulletinBoard.Share;

namespace BulletinBoard.BoxNet {
	/// <summary>
	/// BoxNetShareSetting.xaml の相互作用ロジック
	/// </summary>
	public partial class BoxNetShareSetting : UserControl {
		/// <summary>
		/// Element and attribute names read from the get_account_tree response XML.
		/// </summary>
		const string TAG_TREE = "tree";
		const string TAG_FOLDER = "folder";
		const string TAG_FOLDERS = "folders";
		const string TAG_FILES = "files";
		const string ATTR_ID = "id";
		const string ATTR_NAME = "name";

		/// <summary>
		/// Dialog host, used to toggle its OK button and to get the window host that nested dialogs
		/// and the logon control need.
		/// </summary>
		IBulletinBoardChildWindowHost _host;

		public BoxNetShareSetting(IBulletinBoardChildWindowHost host) {
			_host = host;
			InitializeComponent();

			// OK stays disabled until a folder is selected in the tree, so a confirmed dialog
			// normally reaches OnOK with a selection.
			_host.EnableButton(ChildWindowResult.OK, false);
			
			this.buttonCreateFolder.Click += this.buttonCreateFolder_Click;
			this.treeViewFolders.SelectedItemChanged += this.treeViewFolders_SelectedItemChanged;
			// Copies the token held by BoxNetStorageFactory into the logon control's helper before
			// logon starts.
			logonControl.BoxNetHelper.AuthToken = BoxNetStorageFactory.AuthToken;
			logonControl.LoggedOn += this.logonControl_LoggedOn;
			// call initialize at host loaded 
			host.Loaded += this.host_Loaded;
		}

		#region IBulletinBoardShareSetting

		private void logonControl_LoggedOn() {
			UpdateTree();
		}

		private void host_Loaded(object sender, RoutedEventArgs e) {
			// Initialization waits for the host's Loaded event because it needs the host's child
			// window host; any failure is shown as a fatal BoxNet error rather than thrown.
			try {
				logonControl.Initialize(_host.GetChildWindowHost());
			} catch (Exception err) {
				ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, err, "Initialize");
			}
		}

		private void buttonCreateFolder_Click(object sender, RoutedEventArgs e) {
			// Nothing happens without a selected item or when its folder element has no id; the
			// new folder is created under the selected one.
			var item = treeViewFolders.SelectedItem as TreeViewItem;
			if (item != null) {
				XElement fElement = (XElement)item.Tag;
				var id = XmlHelper.GetAttribute(fElement, "id");
				if (!string.IsNullOrEmpty(id)) {
					var host = _host.GetChildWindowHost();
					var cw = new CreateFolderDialog(host);
					// The dialog offers only OK, and the entered name is used only when OK is
					// returned.
					ChildWindowResult res = host.ShowChildWindow(cw, "", ChildWindowButton.OnlyOK);
					if (res == ChildWindowResult.OK) {
						var newName = cw.FolderName;
						CreateFolder(id, newName);
					}
				}
			}
		}

		private void CreateFolder(string parentId, string folderName) {
			try {
				XElement eResponse = logonControl.BoxNetHelper.RestRequest("create_folder", true,
					new BoxNetHelper.RestParam("parent_id", parentId),
					new BoxNetHelper.RestParam("name", folderName),
					new BoxNetHelper.RestParam("share", "0")
					);
				// Any status other than create_ok leaves the tree unchanged without a message;
				// reloading rebuilds every item, so the earlier selected item object is discarded.
				if (BoxNetHelper.GetResponseStatus(eResponse) == "create_ok") {
					UpdateTree();
				}
			} catch (Exception err) {
				ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, err);
			}
		}

		public void OnOK() {
			// With no selection ResultStorage keeps its previous value, which is null if it was
			// never set.
			var item = treeViewFolders.SelectedItem as TreeViewItem;
			if (item != null) {
				XElement fElement = (XElement)item.Tag;
				var folders = XmlHelper.SelectNodes(fElement, TAG_FOLDERS);
				var files = XmlHelper.SelectNodes(fElement, TAG_FILES);
				// A folder counts as non-empty when its element has any child named folders or
				// files; for example, a folder element with one files child is rejected with a
				// message and ResultStorage is not set.
				bool hasFolders = folders != null && 0 < folders.Count;
				bool hasFiles = files != null && 0 < files.Count;
				if (hasFolders || hasFiles) {
					// folder is not empty
					AppMessage.AppMessageBox("SHARE_FOLDER_NOT_EMPTY", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return;
				}

				string id = XmlHelper.GetAttribute(fElement, ATTR_ID);
				if (string.IsNullOrEmpty(id)) {
					ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, null, "id is empty");
					return;
				}

				// ResultStorage is the only output; it pairs the helper's current auth token with
				// the chosen folder id.
				ResultStorage = new BoxNetStorage(logonControl.BoxNetHelper.AuthToken, id);
			}
		}

		public IBoardStorage ResultStorage { get; set; }

		#endregion

		#region event handlers

		private void treeViewFolders_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
			MyDebug.WriteLine("treeViewFolders_SelectedItemChanged [{0}]", e.NewValue);

			TreeViewItem item = e.NewValue as TreeViewItem;
			if (item != null) {
				XElement fElement = (XElement)item.Tag;
				MyDebug.WriteLine(fElement);

				// Buttons are only enabled here; a null new value leaves them in their current
				// state.
				_host.EnableButton(ChildWindowResult.OK, true);
				buttonCreateFolder.IsEnabled = true;
			}
		}

		#endregion

		#region tree

		/// <summary>
		/// Retrieve Account Tree from Box.net
		/// </summary>
		/// <returns></returns>
		private bool UpdateTree() {
			try {
				// Requests the tree from folder id 0 with the nozip parameter; a response without
				// a tree element returns false with no message, while an exception is reported and
				// also returns false.
				XElement eResponse = logonControl.BoxNetHelper.RestRequest("get_account_tree", true,
					new BoxNetHelper.RestParam("folder_id", "0"),
					new BoxNetHelper.RestParam("params[]", "nozip")
					);
				XElement eTree = XmlHelper.SelectSingleNode(eResponse, TAG_TREE);
				if (eTree != null) {
					ShowAccountThree(eTree);
					return true;
				}
			} catch (Exception err) {
				ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, err, "UpdateTree");
			}
			return false;
		}

		/// <summary>
		/// Show account tree in the tree view
		/// </summary>
		/// <param name="element"></param>
		void ShowAccountThree(XElement element) {
			try {
				// Clearing first keeps a reload from duplicating items; only the first folder
				// element under tree becomes the single root item.
				this.treeViewFolders.Items.Clear();
				XElement fElement = XmlHelper.SelectSingleNode(element, TAG_FOLDER);
				treeViewFolders.Items.Add(FolderToTreeViewItem(fElement, true));
			} catch (Exception err) {
				ErrorMessage.ShowFatalErrorMessage(ErrorCode.BoxNet, err);
			}
		}

		/// <summary>
		/// Convert XML Folder element to TreeViewItem
		/// </summary>
		/// <param name="folder"></param>
		/// <returns></returns>
		TreeViewItem FolderToTreeViewItem(XElement folder, bool isRoot) {
			// Every item starts expanded, so the whole account tree is visible at once.
			TreeViewItem ti = new TreeViewItem();
			ti.IsExpanded = true;
			string folderName = XmlHelper.GetAttribute(folder, ATTR_NAME);
            // Only the root gets a fallback header from resources when its name attribute is
            // empty; deeper folders with empty names stay blank.
            if (isRoot && string.IsNullOrEmpty(folderName)) {
                folderName = App.GetResourceString("BOX_NET_ROOT_FOLDER");
            }
			ti.Header = folderName;
			ti.Tag = folder;
			// Recurses into each folder child of the folders element, so the item hierarchy
			// mirrors the XML nesting; files never become items.
			XElement elFolders = XmlHelper.SelectSingleNode(folder, TAG_FOLDERS);
			if (elFolders != null) {
				foreach (var sf in XmlHelper.SelectNodes(elFolders, TAG_FOLDER)) {
					ti.Items.Add(FolderToTreeViewItem(sf, false));
				}
			}

			return ti;
		}
		
		private void buttonLogon_Click(object sender, RoutedEventArgs e) {

		}

		#endregion

	}
}
