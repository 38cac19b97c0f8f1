/*
 * Resizable gadget that shows an image and a label and runs an action when clicked. Its state,
 * tooltip, XML saving and property editing all live in an IconGadgetGlobal built around image1 and
 * label1. The board reference arrives through OnPinned and both click handlers depend on it. The
 * right-click property editor opens only while the board reports edit mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using LaptopCenter;
using System.Windows.Input;
using BulletinBoard.GadgetV1;
using LanteRix;
using LaptopCenterGadget;

namespace IconGadget{
public partial class IconGadget3 : UserControl,IGadget{
	//=======================================
	// BulletinBoard関連処理
	IBulletinBoard _bulletinboard;
	IBulletinBoardInternal _bulletinboardinternal;

	//=======================================
	// コンストラクタ、データ
	IconGadgetGlobal _global;

	public IconGadget3(XmlElement elm,double w,double h){
		InitializeComponent();
		// elm is null for a newly created gadget and is the stored element when deserialized, as
		// IconGadget3Factory shows.
		_global=new IconGadgetGlobal(elm,image1,label1);
		}
		
	public FrameworkElement GetFrameworkElement() {
		return this;
		}
	public string GetGadgetClassName(){
		return typeof(IconGadget3).FullName;
		}
	public void OnDoubleClick(MouseButtonEventArgs e){}
	public bool IsWidthResizable(){return true;}
	public bool IsHeightResizable(){return true;}
	public ResizeType IsResizable(){return ResizeType.Resiable;}
	public bool IsRotatable(){return false;}
	/// <summary>
	/// The tooltip counts as present only when the stored text is not the empty string.
	/// </summary>
	public bool HasTooltip(){return _global.__tooltip!="";}
	public string GetTooltipText(){return _global.__tooltip;}
	public bool IsDraggable(Point pointOnGadget){return true;}
	//
	//====シリアライズ
	public bool IsSerializable(){return true;}
	public void Serialize(XmlElement xmlElement,string xmlFilePath){
		_global.SaveXml(xmlElement);
		}
	//
	public void OnPinned(IBulletinBoard board){
		_bulletinboard=board;
		// The cast throws InvalidCastException if the board does not implement
		// IBulletinBoardInternal.
		_bulletinboardinternal=(IBulletinBoardInternal)board;
		}
	public void OnUnpinned(){}
	public void OnDestroy(){}
	public System.Windows.Size GetSize(){
		// ActualWidth and ActualHeight stay 0 until WPF has run the first layout pass.
		return new System.Windows.Size(ActualWidth,ActualHeight);
		}
	public void SetSize(System.Windows.Size size,ResizeEdge edge){}

	public bool IsDraggable(MouseButtonEventArgs e) {
		return true;
		}
	//==============================================================
	// クリックなど
	//==============================================================
	private void RClickUp(object sender, MouseButtonEventArgs e){
		if(_bulletinboardinternal!=null){
			// Outside edit mode a right-click does nothing, and before OnPinned the internal board
			// is null, so the click is ignored.
			if(!_bulletinboardinternal.IsEditting())return;
			_global.EditProperty(_bulletinboard.GetWindow());
			}
		}

	private void OnClick(object sender,RoutedEventArgs e){
		if(_bulletinboard.isShowToolTipOneClick(this)){
			_bulletinboard.showTextToolTip(_global.__tooltip,this);
			return;
			}
		// A false return from OnAction is reported as the LaunchError resource text through the
		// board.
		if(!_global.OnAction()){
			if(_bulletinboard!=null)_bulletinboard.ShowErrorMessage((string)FindResource("LaunchError"),null,null);
			}
		}
	} // class
	} // namespace
