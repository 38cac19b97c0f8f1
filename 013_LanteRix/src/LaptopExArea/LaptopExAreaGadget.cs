/*
 * Builds a fixed, non-resizable area gadget that fills three column panels with child icon gadgets
 * described by the IconData elements of its XML. The constructor calls createIcons. For each icon,
 * createIcons decides whether it may be shown on this machine, creates it through
 * LanteRix.Functions and places it by column number. OnPinned later passes the board on to every
 * child that was created. Serialize writes back the IconData elements received at construction,
 * not state read from the children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using BulletinBoard.GadgetV1;
using System.Xml;
using System.Windows.Input;
using System.Windows.Forms;


namespace LaptopExArea
{
    /// <summary>
    /// LaptopExAreaGadget.xaml の相互作用ロジック
    /// </summary>
    public partial class LaptopExAreaGadget : System.Windows.Controls.UserControl, IGadget
    {
        private IBulletinBoard _bulletinboard;
        private IBulletinBoardInternal _bulletinboardinternal;
        private XmlElement _xmlElement;
        /// <summary>
        /// Holds the children created by createIcons, in creation order. OnPinned walks this list,
        /// so it must be filled before the gadget is pinned.
        /// </summary>
        private ArrayList myGadgets;

        public LaptopExAreaGadget(XmlElement elm, string xmlFilePath, double width, double height)
        {
            InitializeComponent();

            createIcons(elm);
        }

        public void createIcons(XmlElement elm)
        {
            _xmlElement = elm;

            // Decided once per call and applied to every icon below.
            bool isAMD64 = LanteRix.Functions.IsAMD64();

            myGadgets = new ArrayList();
            // Any exception stops icon creation. Icons already added stay in their panels and in
            // myGadgets.
            try
            {
                // Only direct IconData children of the element are read.
                XmlNodeList icons = _xmlElement.SelectNodes("IconData");

                if (_xmlElement != null)
                {
                    foreach (XmlNode icon in icons)
                    {
                        string strType = LanteRix.Functions.getInterText(icon, "Type");
                        // A missing or empty Type falls back to IconGadget4.
                        if (strType == "")
                        {
                            //デフォルトタイプ指定
                            strType = "IconGadget4";
                        }

                        string strLaunchItem = LanteRix.Functions.getInterText(icon, "LaunchItem");
                        string strLaunchItem64 = LanteRix.Functions.getInterText(icon, "LaunchItem64");

                        LanteRix.Functions.checkLocalPath(strLaunchItem);
                        LanteRix.Functions.checkLocalPath(strLaunchItem64);

                        // These checkLocalPath results, not the two calls just above, decide
                        // visibility.
                        bool bUseItem = LanteRix.Functions.checkLocalPath(strLaunchItem);
                        bool bUseItem64 = LanteRix.Functions.checkLocalPath(strLaunchItem64);


                        //まずファイルチェック ON/OFFはLanteRix\ShowAllIcons.txtファイルで確認
                        bool bCreatable = false;                      
                        
                        // The marker file makes every icon creatable whatever the checks below
                        // find, because those checks only ever set bCreatable to true.
                        if (System.IO.File.Exists(System.Environment.ExpandEnvironmentVariables("%ProgramFiles%\\SOLVIMEX\\BulletinBoard\\Gadgets\\LanteRix\\ShowAllIcons.txt")))
                        {
                            bCreatable = true;
                        }

                        // On a 32-bit system only LaunchItem counts. On AMD64, LaunchItem64
                        // decides when it is given, and LaunchItem is used only when LaunchItem64
                        // is empty. So an icon whose LaunchItem64 is given but fails is hidden
                        // even if LaunchItem passes.
                        if (!isAMD64)
                        {
                            if (bUseItem)
                            {
                                bCreatable = true;
                            }
                        }
                        else
                        {
                            if (bUseItem64 || (bUseItem && strLaunchItem64 == ""))
                            {
                                bCreatable = true;
                            }
                        }

                        if (bCreatable)
                        {
                            // createIconGadget may return null, in which case the icon is skipped
                            // with no tooltip and no list entry.
                            UIElement myGadget1 = LanteRix.Functions.createIconGadget(strType, icon);

                            if (myGadget1 != null)
                            {
                                myGadgets.Add(myGadget1);

                                string tooltipText = "";

                                tooltipText = LanteRix.Functions.getInterText(icon, "ToolTip");

                                // "2" and "3" place the icon in AreaE2 or AreaE3 and continue to
                                // the next icon. "1", any other value and a missing No all fall
                                // out of the switch into AreaE1 below.
                                switch (LanteRix.Functions.getInterText(icon, "No"))
                                {
                                    case "1":  //１列目
                                        break;
                                    case "3":  //３列目
                                        AreaE3.Children.Add(myGadget1);
                                        if (tooltipText != "")
                                        {
                                            // TextToolTip is given the column panel, not the icon,
                                            // and the constructed object is not kept in a field.
                                            LanteRix.TextToolTip toolTip = new LanteRix.TextToolTip(AreaE3, tooltipText);
                                        }
                                        continue;
                                    case "2":  //２列目
                                        AreaE2.Children.Add(myGadget1);
                                        if (tooltipText != "")
                                        {
                                            LanteRix.TextToolTip toolTip = new LanteRix.TextToolTip(AreaE2, tooltipText);
                                        }
                                        continue;
                                    default:
                                        break;
                                }

                                //ここに行き着くとすれば、NoそのものがなければだからType 1に行き着く

                                AreaE1.Children.Add(myGadget1);
                                if (tooltipText != "")
                                {
                                    LanteRix.TextToolTip toolTip = new LanteRix.TextToolTip(AreaE1, tooltipText);
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
            }
        }
        #region IGadget メンバ
        
        public FrameworkElement GetFrameworkElement()
        {
            return this;
        }

        public string GetGadgetClassName()
        {
            return typeof(LaptopExAreaGadget).FullName;
        }

        public Size GetSize()
        {
            return new Size(this.ActualWidth, this.ActualHeight);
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

        public ResizeType IsResizable()
        {
            return ResizeType.None;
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

        public void OnDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The foreach casts each child to IGadget, so a created element that is not an IGadget
        /// throws InvalidCastException here.
        /// </summary>
        public void OnPinned(IBulletinBoard board)
        {
            _bulletinboard = board;
            _bulletinboardinternal = (IBulletinBoardInternal)board;

            //子ガジェットのOnPinned
            foreach (IGadget gadget in myGadgets)
            {
                gadget.OnPinned(_bulletinboard);
                
            }
        }

        public void OnUnpinned()
        {
        }

        /// <summary>
        /// Each IconData from the constructor element is recreated under the target element by
        /// copying its InnerXml. Child elements and text are carried over, but attributes on
        /// IconData itself are not.
        /// </summary>
        public void Serialize(XmlElement xmlElement, string xmlFilePath)
        {           
            XmlElement elm;

            XmlElement xmlE = _xmlElement;
            XmlDocument xmlDoc = xmlElement.OwnerDocument;
            try
            {
                XmlNodeList icons = xmlE.SelectNodes("IconData");

                if (xmlE != null)
                {
                    foreach (XmlNode icon in icons)
                    {
                        elm = xmlDoc.CreateElement("IconData");
                        elm.InnerXml = icon.InnerXml;
                        xmlElement.AppendChild(elm);
                    }
                }                
            }
            catch
            {
            }
        }

        public void SetSize(Size size, ResizeEdge edge)
        {
        }
     

        #endregion
    }
}
