/*
 * Builds the list of icon definitions and the display order for the launcher gadget, and creates
 * icon objects on demand. The constructor reads IconSettings.xml into icons and order. If an extra
 * XML element is given, it then adds custom icons and writes their names into order at the slot
 * given by each one's No element, so the default pass must run first to allocate order.
 * CreateIconFactory finds a definition by name and builds its icon. It uses either the built-in
 * simple factory or a factory type loaded by reflection from the definition's assembly.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using System.Windows;
using AlnoRex;

namespace LaptopCenterGadget
{
    internal class IconFactories
    {
        /// <summary>
        /// One icon definition. Because it is a struct, icons holds boxed copies, and each entry is
        /// filled in completely before it is added.
        /// </summary>
        public struct IconData
        {
            /// <summary>
            /// dllname is already combined with the base path when read from IconSettings.xml.
            /// Custom icons never set it, so it stays null for them.
            /// </summary>
            public String name, caption, dllname, launchitem, classname;
            public XmlElement privateData;
            public string existenceCheck;
        }

        /// <summary>
        /// Default icons come first in file order, followed by the visible custom icons.
        /// </summary>
        private ArrayList icons;
        /// <summary>
        /// Icon names in display order, sized by the count of ORDER/ITEM entries. It stays null if
        /// IconSettings.xml cannot be read.
        /// </summary>
        private string[] order;
        private LanteRix.RenlaNia.ConvertKeyWords keywords;

        public ArrayList GetIcons()
        {
            return icons;
        }

        /// <summary>
        /// The first definition with a matching name wins, and null is returned when none matches.
        /// Load failures, such as a missing assembly or a class name that is not found, throw to
        /// the caller.
        /// </summary>
        public LaptopCenter.Icon CreateIconFactory(string name, LaptopCenter.ILaptopCenter lc)
        {
            foreach (IconData data in icons)
            {
                if (data.name == name)
                {
                    // 見つけた
                    LaptopCenter.IconFactory factory = null;
                    if (data.classname == SIMPLE_ICON_CLASS_NAME)
                    {
                        factory = new AlnoRex.SimpleIconFactory();
                    }
                    else
                    {
                        Assembly asm = Assembly.LoadFrom(data.dllname);
                        Type obj = asm.GetType(data.classname);
                        factory = Activator.CreateInstance(obj) as LaptopCenter.IconFactory;
                    }
                    // The last argument is the folder of the assembly. For custom icons dllname is
                    // null, and Path.GetDirectoryName(null) returns null.
                    return factory.CreateIcon(lc, data.caption, data.privateData,
                        Path.GetDirectoryName(data.dllname));
                }
            }
            return null;
        }

        public string[] GetOrder()
        {
            return order;
        }
        private const string ICONS_DIR = "Icons";
        private const string SIMPLE_ICON_CLASS_NAME = "AlnoRex.SimpleIconFactory";

        /// <summary>
        /// An empty filePath falls back to path. Only the settings file location uses filePath; DLL
        /// names are still combined with path. Any failure reading the file or finding ICONS or
        /// ORDER is swallowed, leaving icons empty and order null.
        /// </summary>
        private void CreateDefaultIcons(string path, string filePath, string lang)
        {
            if (filePath == "")
            {
                filePath = path;
            }

            string path2 = path;
            try
            {
                XmlDocument doc = new XmlDocument();
                // コンフィギュレーションファイルの読込
                string document = Path.Combine(filePath, "IconSettings.xml");
                if (document == null) { return; }

                using (XmlTextReader xmlTextReader = new XmlTextReader(document))
                {
                    if (xmlTextReader != null)
                    {
                        doc.Load(xmlTextReader);
                    }
                }
                // アイコンの設定
                XmlElement xmlElement = (XmlElement)doc.SelectSingleNode("ICONS");
                // アイコンの順番
                XmlElement xmlElement2 = (XmlElement)xmlElement.SelectSingleNode("ORDER");
                // アイコンの順番を設定
                XmlNodeList xmlNodeList = xmlElement2.SelectNodes("ITEM");
                // One slot per ITEM, filled in document order with each ITEM's text.
                this.order = new string[xmlNodeList.Count];
                int num = 0;
                foreach (XmlElement xmlElement3 in xmlNodeList)
                {
                    this.order[num] = xmlElement3.InnerText;
                    num++;
                }
                // アイコン一覧を取り出し
                XmlNodeList xmlNodeList2 = xmlElement.SelectNodes("ICON");
                // Each ICON is parsed on its own. One that lacks Name, DLLName, ClassName or
                // ExistenceCheck throws inside and is skipped by the inner catch, while later ones
                // are still read. Caption and PrivateData may be absent.
                foreach (XmlNode xmlNode in xmlNodeList2)
                {
                    try
                    {
                        IconFactories.IconData item = default(IconFactories.IconData);
                        string captionEn = null;
                        XmlElement xmlElement4;

                        // An exact lang match sets the caption. Otherwise the last "en" or
                        // untagged caption is used. For example, with en="Help" and lang "fr", the
                        // caption becomes "Help". GetAttribute returns "" for a missing attribute,
                        // so untagged captions are caught by the "" test.
                        foreach (XmlElement xmlElement4_ in xmlNode.SelectNodes("Caption"))
                        {
                            xmlElement4 = xmlElement4_;
                            string lType = xmlElement4.GetAttribute("lang");

                            if (lType == lang)
                            {
                                item.caption = xmlElement4.InnerText;
                            }

                            if (lType == "en")
                            {
                                captionEn = xmlElement4.InnerText;
                            }

                            if (lType == "" || lType == null)
                            {
                                captionEn = xmlElement4.InnerText;
                            }
                        }

                        if (item.caption == null)
                        {
                            item.caption = captionEn;
                        }

                        xmlElement4 = (XmlElement)xmlNode.SelectSingleNode("Name");
                        item.name = xmlElement4.InnerText;
                        XmlElement xmlElement5 = (XmlElement)xmlNode.SelectSingleNode("DLLName");
                        // Combined with path, not filePath, so assemblies are looked up beside the
                        // gadget.
                        item.dllname = Path.Combine(path2, xmlElement5.InnerText);
                        XmlElement xmlElement6 = (XmlElement)xmlNode.SelectSingleNode("ClassName");
                        item.classname = xmlElement6.InnerText;
                        XmlElement xmlElement7 = (XmlElement)xmlNode.SelectSingleNode("ExistenceCheck");
                        item.existenceCheck = xmlElement7.InnerText;
                        XmlElement xmlElement8 = (XmlElement)xmlNode.SelectSingleNode("PrivateData");
                        item.privateData = xmlElement8;

                        icons.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each IconData, this reads the launch items, decides whether the icon is shown,
        /// claims its order slot and builds a PrivateData element for SimpleIconFactory. A failure
        /// in any one entry, such as a missing Content, a bad No or a null order, drops only that
        /// entry.
        /// </summary>
        private void CreateCustomIcons(string dir, XmlElement additionalGadget)
        {
            keywords = new LanteRix.RenlaNia.ConvertKeyWords();
            XmlNodeList xmlNodeList2 = additionalGadget.SelectNodes("IconData");
            foreach (XmlNode iconDataNode in xmlNodeList2)
            {
                try
                {
                    IconData item = new IconData();

                    bool is64bitOS = LanteRix.Functions.IsAMD64();

                    // Launch fields whose element is absent stay as empty strings.
                    String Launchitem = "";
                    String Launchitem64 = "";
                    String Parameters = "";
                    String Parameters64 = "";

                    if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "LaunchItem"))
                    {
                        Launchitem = iconDataNode["LaunchItem"].InnerText;
                    }
                    if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "LaunchItem64"))
                    {
                        Launchitem64 = iconDataNode["LaunchItem64"].InnerText;
                    }

                    if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "Parameters"))
                    {
                        Parameters = iconDataNode["Parameters"].InnerText;
                    }
                    if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "Parameters64"))
                    {
                        Parameters64 = iconDataNode["Parameters64"].InnerText;
                    }

                    String launchpath = "";
                    String launchparam = "";
                    String imagefile = "";


                    // コンテンツを取り出し
                    XmlElement contentElement = (XmlElement)iconDataNode.SelectSingleNode("Content");
                    item.name = contentElement.InnerText;
                    // 番号を取り出し
                    XmlElement numElement = (XmlElement)iconDataNode.SelectSingleNode("No");
                    // No is 1-based: No=3 writes order[2]. A value that is not a number or is
                    // outside order's range throws, and the entry is dropped.
                    int num = int.Parse(numElement.InnerText);


                    bool isLaunchItem = LanteRix.Functions.checkLocalPath(Launchitem);
                    bool isLaunchItem64 = LanteRix.Functions.checkLocalPath(Launchitem64);
                    bool isShowAllIcons = false;
                    // When this marker file exists, every entry is shown even when no launch item
                    // qualifies; launchpath and launchparam then stay "".
                    if (System.IO.File.Exists(System.Environment.ExpandEnvironmentVariables("%ProgramFiles%\\SOLVIMEX\\BulletinBoard\\Gadgets\\LanteRix\\ShowAllIcons.txt")) == true)
                    {
                        isShowAllIcons = true;
                    }

                    // On the 32-bit branch only LaunchItem counts, and it goes through
                    // ConvertDMIinParmeter.
                    if (is64bitOS == false)
                    {
                        if (isLaunchItem == true)
                        {
                            launchpath = LanteRix.Functions.ConvertDMIinParmeter(Launchitem);
                            launchparam = LanteRix.Functions.ConvertDMIinParmeter(Parameters);
                            isShowAllIcons = true;
                        }
                    }
                    else
                    {
                        // On the 64-bit branch LaunchItem64 is preferred. LaunchItem is used only
                        // when LaunchItem64 is empty or absent, and then it is taken without
                        // ConvertDMIinParmeter. A LaunchItem64 that is present but fails the check
                        // hides the entry, unless the marker file exists.
                        if (isLaunchItem64 == true || ((isLaunchItem == true) && (Launchitem64 == "")))
                        {
                            isShowAllIcons = true;
                            if (isLaunchItem64 == true)
                            {
                                launchpath = LanteRix.Functions.ConvertDMIinParmeter(Launchitem64);
                                launchparam = LanteRix.Functions.ConvertDMIinParmeter(Parameters64);
                            }
                            else
                            {
                                launchpath = Launchitem;
                                launchparam = Parameters;
                            }
                        }
                    }

                    // イメージファイルの取り出し
                    XmlNode imageNode = iconDataNode.SelectSingleNode("ImageFile");
                    if (imageNode != null)
                    {
                        imagefile = imageNode.InnerText;
                    }

                    // アイコンの順番を設定
                    if (isShowAllIcons == true)
                    {
                        // A visible custom icon overwrites whatever default name was in that slot.
                        order[num - 1] = item.name;
                    }
                    else
                    {
                        // A hidden icon is skipped; the IconData after it are still read.
                        continue;
                    }

                    // The caption is the same Content text as the name.
                    item.caption = contentElement.InnerText;

                    // Custom icons always go through the built-in simple factory, so
                    // CreateIconFactory loads no assembly for them.
                    item.classname = SIMPLE_ICON_CLASS_NAME;
                    // プライベートデータを作成
                    XmlDocument doc = new XmlDocument();
                    XmlElement privateData = doc.CreateElement("PrivateData");
                    XmlElement launchtag = doc.CreateElement("LaunchItem");
                    XmlElement launchParamtag = doc.CreateElement("Parameters");
                    XmlElement imagetag = doc.CreateElement("ImageFile1");
                    XmlElement tooltiptag = doc.CreateElement("ToolTip");
                    // 起動ファイル
                    launchtag.InnerText = launchpath;
                    privateData.AppendChild(launchtag);
                    // パラメータ
                    launchParamtag.InnerText = launchparam;
                    privateData.AppendChild(launchParamtag);
                    // イメージファイル
                    imagetag.InnerText = imagefile;
                    privateData.AppendChild(imagetag);
                    // ツールチップ
                    if (LanteRix.Functions.hasXMLElementbyName(iconDataNode, "ToolTip"))
                    {
                        tooltiptag.InnerText = iconDataNode["ToolTip"].InnerText;
                        privateData.AppendChild(tooltiptag);
                    }

                    // このプライベートデータをアイコンのPrivateDataに付け加える
                    privateData.AppendChild(imagetag);


                    item.privateData = privateData;
                    icons.Add(item);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The icons list must exist before either pass adds to it. Custom icons are processed only
        /// when additionalGadget is non-null, and after the defaults, because they write into the
        /// order array.
        /// </summary>
        public IconFactories(string path, string filePath, string lang, XmlElement additionalGadget)
        {
            this.icons = new ArrayList();
            this.CreateDefaultIcons(path, filePath, lang);
            if (additionalGadget != null)
            {
                this.CreateCustomIcons(path, additionalGadget);
            }
        }
    }
}
