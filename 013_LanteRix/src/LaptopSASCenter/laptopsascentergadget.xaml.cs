/*
 * A container gadget that builds child icon gadgets from the IconData children of its saved XML
 * element and places them in three areas, AreaC1 to AreaC3. An icon is created only if its launch
 * target exists for the current architecture, or whenever a ShowAllIcons.txt marker file exists.
 * Created gadgets are kept in myGadgets so that OnPinned can pass the board to each one. The
 * container cannot be dragged, resized or rotated and reports itself as not serializable, yet
 * Serialize still copies the IconData nodes back out.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;
using LanteRix;

namespace LaptopSASCenter
{
    /// <summary>
    /// Interaction logic for LaptopSASCenterGadget.xaml
    /// </summary>
    public partial class LaptopSASCenterGadget : UserControl, BulletinBoard.GadgetV1.IGadget
    {
        private BulletinBoard.GadgetV1.IBulletinBoard _bulletinboard;
        private BulletinBoard.GadgetV1.IBulletinBoardInternal _bulletinboardinternal;
        private XmlElement _xmlElement;
        /// <summary>
        /// Holds the child gadgets in creation order; each run of createIcons replaces it with a
        /// new list.
        /// </summary>
        private ArrayList myGadgets;


        public LaptopSASCenterGadget(XmlElement elm, double width, double height)
        {
            InitializeComponent();
            createIcons(elm);
        }

        public void createIcons(XmlElement elm)
        {
            myGadgets = new ArrayList();
            // The element is kept so that Serialize can copy the same IconData nodes later.
            _xmlElement = elm;
            try
            {
                // A null element makes this call throw; the empty catch at the end then leaves
                // myGadgets empty and no icons are shown.
                XmlNodeList xmlNodeList = _xmlElement.SelectNodes("IconData");
                // The architecture is checked once for all nodes, whereas the marker-file check
                // below is repeated for every node.
                bool is64 = Functions.IsAMD64();
                if (_xmlElement != null)
                {
                    //横に新規に並べる
                    //Areaにガジェット類を作成
                    foreach (XmlNode node in xmlNodeList)
                    {
                        String itype = Functions.getInterText(node, "Type");
                        String launchItem = Functions.getInterText(node, "LaunchItem");
                        String launchItem64 = Functions.getInterText(node, "LaunchItem64");
                        Boolean ItemIsExist = LanteRix.Functions.checkLocalPath(launchItem); ;
                        Boolean ItemIsExist64 = LanteRix.Functions.checkLocalPath(launchItem64); ;
                        Boolean isCreateIcon = false;
                        //file check
                        
                        if (System.IO.File.Exists(System.Environment.ExpandEnvironmentVariables(
                         "%ProgramFiles%\\" + "SOLVIMEX\\BulletinBoard\\Gadgets\\LanteRix\\" + "ShowAllIcons.txt")))
                        {
                            // With the marker file present every node passes this test, but a null
                            // result from createIconGadget is still skipped.
                            isCreateIcon = true;
                        }
                        // Example: on a 64-bit system, a node with an existing LaunchItem and an
                        // empty LaunchItem64 is shown, while a node whose LaunchItem64 is set but
                        // fails checkLocalPath is hidden even if its LaunchItem exists. On 32-bit
                        // only LaunchItem is checked.
                        if ( !is64 )
                        {
                                //32bit
                                if (ItemIsExist)
                                {
                                    isCreateIcon = true;
                                }
                        }else{
                            if(ItemIsExist64 || (ItemIsExist && launchItem64 == "")){
                                //32bit固有のアイコンのとき
                                isCreateIcon = true;
                            }
                        }

                        //生成できないリンク先の場合、もしくは明示的に表示しない場合が指定された場合に表示されない
                        if (isCreateIcon)
                        {   
                            BulletinBoard.GadgetV1.IGadget myIconGadget = (BulletinBoard.GadgetV1.IGadget)Functions.createIconGadget(itype, node);
                            if (myIconGadget != null)
                            {
                                myGadgets.Add(myIconGadget);

                                String tooltipstr = "";

                                tooltipstr = Functions.getInterText(node, "ToolTip");

                                // A No value of 2 or 3 selects AreaC2 or AreaC3; 1, an empty value
                                // and any other value fall through to AreaC1.
                                switch (Functions.getInterText(node, "No"))
                                {
                                    case "1":
                                    default:
                                        AreaC1.Children.Add((UIElement)myIconGadget);
                                        if (tooltipstr != "")
                                        {
                                            // The TextToolTip is constructed with the area rather
                                            // than the icon, and the created object is not kept.
                                            new TextToolTip(AreaC1, tooltipstr);
                                        }
                                        break;
                                    case "2":
                                        AreaC2.Children.Add((UIElement)myIconGadget);
                                        if (tooltipstr != "")
                                        {
                                            new TextToolTip(AreaC2, tooltipstr);
                                        }

                                        break;
                                    case "3":
                                        AreaC3.Children.Add((UIElement)myIconGadget);
                                        if (tooltipstr != "")
                                        {
                                            new TextToolTip(AreaC3, tooltipstr);
                                        }
                                        break;

                                }

                            }
                        }
                    }

                }
            }
            catch (Exception)
            {
            }

        }

        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(LaptopSASCenterGadget).FullName;
        }

        public Size GetSize()
        {
            return new Size(ActualWidth, ActualHeight);
        }

        public string GetTooltipText()
        {
            return null;
        }

        public bool HasTooltip()
        {
            return false;
        }

        public bool IsDraggable(Point pointOnGadget)
        {
            return false;
        }

        public bool IsHeightResizable()
        {
            return false;
        }

        public BulletinBoard.GadgetV1.ResizeType IsResizable()
        {
            return BulletinBoard.GadgetV1.ResizeType.None;
        }

        public bool IsRotatable()
        {
            return false;
        }

        public bool IsSerializable()
        {
            return false;
        }

        public bool IsWidthResizable()
        {
            return false;
        }

        public void OnDestroy()
        {
        }

        public void OnDoubleClick(MouseButtonEventArgs e)
        {
        }

        public void OnPinned(BulletinBoard.GadgetV1.IBulletinBoard board)
        {
            _bulletinboard = board;
            // The explicit cast throws if the board lacks IBulletinBoardInternal, and this happens
            // before any child is pinned.
            _bulletinboardinternal = (BulletinBoard.GadgetV1.IBulletinBoardInternal)board;
            foreach(BulletinBoard.GadgetV1.IGadget gadget in myGadgets)
            {
               gadget.OnPinned(_bulletinboard);
            }
        }

        public void OnUnpinned()
        {
        }

         /// <summary>
        /// シリアライズ
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="xmlFilePath"></param>
        public void Serialize(XmlElement xmlElement, string xmlFilePath)
        {
            XmlElement elm = _xmlElement;
            XmlDocument doc = xmlElement.OwnerDocument;
            try
            {
                // This reads the element saved at construction, not anything the child icons hold
                // now; a null _xmlElement throws here, and the catch then writes nothing.
                XmlNodeList xmlNodeList = elm.SelectNodes("IconData");

                //横に新規に並べる
                //Areaにガジェット類を作成
                if(elm !=null)
                foreach (XmlNode node in xmlNodeList)
                {
                    // The element is created from the target's owner document so it can be
                    // appended there. Only each node's InnerXml is copied, so attributes on the
                    // IconData elements themselves are not written.
                    XmlElement oldNode = doc.CreateElement("IconData");
                    oldNode.InnerXml = node.InnerXml;
                    xmlElement.AppendChild(oldNode);
                }
            }
            catch
            {
            }
        }

        public void SetSize(System.Windows.Size size, BulletinBoard.GadgetV1.ResizeEdge edge)
        {
        }

        

    }
}
