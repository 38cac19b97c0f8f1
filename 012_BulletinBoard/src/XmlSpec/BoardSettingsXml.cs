namespace BulletinBoard.XmlSpec
{
	static class BoardSettingNoteXml
	{
		/// <summary>
		/// Root element of the settings note stored with the online note service.
		/// </summary>
		internal const string SETTING_NOTE_ROOT = "BulletinBoardSettings";

		internal const string BOARD_ROOT = "EvernoteBoardInfo";
		internal const string INK_ISF_ELEMENT = "InkIsf";

		/// <summary>
		/// Element holding the query that decides which notes an Evernote board shows.
		/// </summary>
		internal const string EVERNOTE_BOARD_CONDITION = "Condition";
		internal const string NOTEBOOK_GUID = "NotebookGuid";
		internal const string TAGS_GUID = "Tags";
		internal const string TAG_GUID = "TagGuid";

		internal const string SEARCH_GUID = "SearchGuid";

		internal const string NOTES_ELEMENT = "Notes";
		internal const string NOTE_ELEMENT = "Note";
		internal const string NOTE_GUID_ELEMENT = "NoteGuid";

		internal const string EVERNOTE_LABEL = "Label";
	}

	/// <summary>
	/// Descriptor written alongside a shared board naming its owner, board file, label and
	/// thumbnail.
	/// </summary>
	static class BoardShareXml
	{
		/// <summary>
		/// Default name of the shared-board descriptor file, which uses the app's own extension.
		/// </summary>
		internal const string DEFAULT_FILE_NAME = "Board.tbbs";

		internal const string ROOT_ELEMENT = "BoardShare";

		internal const string OWNER_ELEMENT = "Owner";

		internal const string BOARD_FILE_ELEMENT = "BoardFile";

		internal const string LABEL_ELEMENT = "Label";

		internal const string THUMBNAIL_ELEMENT = "Thumbnail";

		internal const string DEFAULT_THUMBNAIL_NAME = "Thumbnail.png";
	}

	/// <summary>
	/// 보드의 정보를 저장하는 XML 구조
	/// </summary>
	static class BoardXml
	{
		/// <summary>
		/// 보드 정보가 포함된 최상위 엘리먼트 이름
		/// </summary>
		internal const string BOARD_ELEMENT = "Board";

		internal const string BOARD_SETTINGS_ELEMENT = "BoardSettings";

		internal const string BOARD_BACKGROUND_ELEMENT = "Background";

		internal const string FILENAME_ELEMENT = "FileName";

		internal const string INKNAME_ELEMENT = "InkName";

		/// <summary>
		/// PenData가 저장되는 엘리먼트 이름
		/// </summary>
		internal const string INK_OLD_ELEMENT = "Ink";
		/// <summary>
		/// Current element name for pen data.
		/// </summary>
		internal const string INK_ELEMENT = "InkData";

		/// <summary>
		/// 게시물들이 저장되는 엘리먼트 이름
		/// </summary>
		internal const string GADGETS_ELEMENT = "Gadgets";

		/// <summary>
		/// 게시물 정보가 저장되는 엘리먼트 이름
		/// </summary>
		internal const string GADGET_ELEMENT = "Gadget";

		/// <summary>
		/// 게시물의 저장된 설정을 보관
		/// </summary>
		internal const string GADGET_SETTINGS_ELEMENT = "GadgetSettings";

		/// <summary>
		/// 게시물의 클래스를 식별하는데 사용될 엘리먼트
		/// </summary>
		internal const string GADGET_CLASS_NAME_ELEMENT = "ClassName";

		/// <summary>
		/// 게시물의 레이아웃이 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_LAYOUT_ELEMENT = "Layout";

		/// <summary>
		/// X좌표가 저장된 속성 이름
		/// </summary>
		internal const string GADGET_X_ATTRIBUTE = "X";

		/// <summary>
		/// Y좌표가 저장된 속성 이름
		/// </summary>
		internal const string GADGET_Y_ATTRIBUTE = "Y";

		/// <summary>
		/// Z축값이 저장된 엘리먼트 이름. z값은 onLoaded시점에서 로직으로 강제로 재계산하므로 필요가 없음
		/// 단 이전 버전과의 호환을 위해서는 정보가 들어있어야 함
		/// </summary>
		internal const string GADGET_Z_ELEMENT = "Z";

		/// <summary>
		/// 넓이값이 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_WIDTH_ELEMENT = "Width";

		/// <summary>
		/// 높이값이 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_HEIGHT_ELEMENT = "Height";

		/// <summary>
		/// 회전값이 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_ANGLE_ELEMENT = "Angle";

		/// <summary>
		/// 비율값이 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_SCALE_ELEMENT = "Scale";

		/// <summary>
		/// 수정가능여부가 저장된 엘리먼트 이름
		/// </summary>
		internal const string GADGET_EDITTABLE_ELEMENT = "Edittable";

		/// <summary>
		/// Ink 파일의 확장자
		/// </summary>
		internal const string INK_EXTENSION = ".ink";

		/// <summary>
		/// 버전 속성 이름
		/// </summary>
		internal const string FILE_VERSION = "version";

		/// <summary>
		/// 버전 기본값
		/// </summary>
		internal const string CURRENT_VERSION = "1.6";

		internal const string BOARD_FILE_NAME = "Board.xml";

		internal const string GADGET_GUID = "GadgetGuid";

		internal const string MODIFIED_USER_GUID = "ModifiedUser";

		internal const string MODIFIED_TIME = "ModifiedTime";

		internal const string BOARD_GUID = "BoardGuid";

		/// <summary>
		/// Bookkeeping files kept next to the board for comparing local and remote copies during
		/// sync.
		/// </summary>
		internal const string LAST_MODIFY_INFO_FILENAME = "LastModifyInfo.dat";

		internal const string LOCAL_STORAGE_INFO_FILENAME = "LocalStorageInfo.dat";
		internal const string REMOTE_STORAGE_INFO_FILENAME = "RemoteStorageInfo.dat";

		/// <summary>
		/// Shares the names Width and Height with the gadget constants; they are told apart by
		/// their parent element.
		/// </summary>
		internal const string BOARD_WIDTH = "Width";
		internal const string BOARD_HEIGHT = "Height";

		internal const string BOARD_MARGIN_SIDE = "MarginSide";
		internal const string BOARD_MARGIN_BOTTOM = "MarginBottom";
	}

	/// <summary>
	/// 여러개의 보드를 지원하기 위한 Board List의 정보를 저장하는 XML 구조
	/// </summary>
	static class BoardsXml
	{
		/// <summary>
		/// BoardSettins를 저장하기 위한 파일 이름
		/// </summary>
		internal const string FILE_NAME = "Boards.xml";

		/// <summary>
		/// 보드 정보가 포함된 최상위 엘리먼트 이름
		/// </summary>
		internal const string BOARDS_ROOT_ELEMENT = "BoardSettings";
		
		/// <summary>
		/// 보드 정보가 포함된 최상위 엘리먼트 이름
		/// </summary>
		internal const string NORMAL_BOARDS_ELEMENT = "Boards";

		/// <summary>
		/// 휴지통의 Board 리스트가 포함된 엘리먼트 이름
		/// </summary>
		internal const string RECYCLEBIN_BOARDS_ELEMENT = "TrashBin";

		/// <summary>
		/// 보드의 정보가 표현 된 엘리먼트 이름
		/// </summary>
		internal const string BOARD_ELEMENT = "Board";

		/// <summary>
		/// 보드의 파일 이름을 표현한 엘리먼트 이름
		/// </summary>
		internal const string FILE_NAME_ELEMENT = "FileName";

		/// <summary>
		/// 수정가능여부가 저장된 엘리먼트 이름
		/// </summary>
		internal const string EDITTABLE_ELEMENT = "Edittable";

		/// <summary>
		/// 보드 XML 파일명에 사용되는 키워드
		/// </summary>
		internal const string BOARD_FILE_NAME_PREFIX = "board";

		/// <summary>
		/// 보드 XML 파일명에 사용되는 확장자
		/// </summary>
		internal const string BOARD_FILE_NAME_EXT = ".xml";

		/// <summary>
		/// 보드 썸네일명에 사용되는 키워드
		/// </summary>
		internal const string CACHE_FILE_NAME = "Cache";

		/// <summary>
		/// 보드 썸네일명에 사용되는 확장자
		/// </summary>
		internal const string CACHE_FILE_NAME_EXT = ".png";

		internal const string DEFAULT_CACHE_FILE_NAME = "Board.png";

		/// <summary>
		/// 보드 이름을 표현한 엘리먼트 이름
		/// </summary>
		internal const string LABEL_ELEMENT = "Label";

		/// <summary>
		/// 보드 배경화면을 표현한 엘리먼트 이름
		/// </summary>
		internal const string BOARD_BACKGROUND_ELEMENT = "Background";

		/// <summary>
		/// 보드 표시 옵션을 저장하는 엘리멘트 이름
		/// </summary>
		internal const string BOARD_SHOW_OPTION = "ShowOption";

		/// <summary>
		/// 보드 타임머신 파일이 존재하는지 여부
		/// </summary>
		internal const string FILE_NAME_ELEMENT_REELTIME_EXISTS = "FileNameReelTimeExists";

		/// <summary>
		/// 버전 속성 이름
		/// </summary>
		internal const string FILE_VERSION = "version";

		/// <summary>
		/// 버전 기본값
		/// </summary>
		internal const string CURRENT_VERSION = "1.6";

		/// <summary>
		/// Class name used to pick the IBoardStorageFactory that restores a shared board's storage.
		/// </summary>
		internal const string STORAGE_CLASS = "ShareStorageClass";

		internal const string STORAGE_SETTINGS = "ShareStorageSettings";

		internal const string BOARD_GUID = "BoardGuid";

		internal const string IS_HIDDEN = "Hidden";

		/// <summary>
		/// 보드 Class임을 나타냄
		/// </summary>
		internal const string EVERNOTE_BOARD = "EvernoteBoard";
	}

	/// <summary>
	/// Version 1의 정보를 저장하는 XML 구조
	/// </summary>
	static class BoardsXml_V1
	{
		/// <summary>
		/// Version 1 저장 시에 사용된 파일명
		/// </summary>
		internal const string FILE_NAME = "Boards.xml";

		/// <summary>
		/// Version 1 엘리멘트 이름
		/// </summary>
		internal const string BOARDS_ROOT_ELEMENT = "Boards";
	}

	/// <summary>
	/// Application-wide settings such as auto-save delay, default background and sync interval.
	/// </summary>
	static class ConfigurationXml
	{
		/// <summary>
		/// Configuration.xml의 파일명
		/// </summary>
		internal const string FILE_NAME = "Configuration.xml";

		/// <summary>
		/// 설정값이 표현 된 엘리먼트 이름
		/// </summary>
		internal const string ROOT_ELEMENT = "Configuration";

		/// <summary>
		/// auto saving delay in sec
		/// </summary>
		internal const string AUTO_SAVE_DELAY_ELEMENT = "AutoSaveDelaySec";

		/// <summary>
		/// 보드 기본 배경화면 정보를 표현한 Element
		/// </summary>
		internal const string DEFAULT_BACKGROUND_ELEMENT = "DefaultBackground";

		/// <summary>
		/// MaximizedTopMargin 엘리먼트 이름
		/// </summary>
		internal const string MAXIMIZED_TOP_MARGIN_ELEMENT = "MaximizedTopMargin";

		/// <summary>
		/// auto sync interval in sec
		/// </summary>
		internal const string AUTO_SYNC_INTERVAL = "AutoSyncIntervalSec";
	}
}
