/*
 * The factory the board uses for LaptopHelpCenterGadget. New gadgets are built from a null
 * element. Restored ones are built from the saved element after two of its paths have been passed,
 * together with the saved file's path, through Functions.setFileMUIPath. The thumbnail comes from
 * a resource found through a temporary instance. The gadget is always reported as available, and
 * OnDisplay does nothing.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;

namespace LaptopHelpCenter
{
    /// <summary>
    /// Laptop Help Centerガジェットのファクトリクラスです。
    /// </summary>
    public class LaptopHelpCenterGadgetFactory : IGadgetFactory
    {
        /// <summary>
        /// ワークスペースに新規にガジェットを生成するときに呼び出される。
        /// ここでインスタンスを生成して返す。
        /// </summary>
        /// <param name="defaultWidth">ガジェットの幅(pixel)</param>
        /// <param name="defaultHeight">ガジェットの高さ(pixel)</param>
        /// <param name="parameter"></param>
        /// <returns>ガジェット</returns>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter)
        {
            // Width and height are passed on unchanged; the parameter argument is not used.
            LaptopHelpCenterGadget g = new LaptopHelpCenterGadget(null,defaultWidth,defaultHeight);
            return g;
        }

        /// <summary>
        /// ワークスペースにガジェットを配置し直すときに呼び出される。
        /// 引数のxmlElementからガジェットのインスタンスを生成して返す。
        /// </summary>
        /// <param name="xmlElement"></param>
        /// <param name="xmlFilePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns>ガジェット</returns>
        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            // Only an empty string skips the rewrite; a null path also enters this branch.
            if (xmlFilePath != "")
            {
                //フォルダパスがあれば、MUIファイルのパス修正しておく
                xmlElement = LanteRix.Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/ImageFile");
                // Each call's return value replaces xmlElement, so the second rewrite works on the
                // result of the first.
                xmlElement = LanteRix.Functions.setFileMUIPath(xmlElement, xmlFilePath, "IconData/RTF/Name");
            }
            LaptopHelpCenterGadget g = new LaptopHelpCenterGadget(xmlElement, width, height);
            return g;
        }

        /// <summary>
        /// ガジェットの正式名称を返す
        /// </summary>
        /// <returns>ガジェットの正式名称</returns>
        public string GetDisplayName()
        {
            return "Laptop Help Center";
        }

        /// <summary>
        /// ガジェットの完全名前空間名を返す
        /// </summary>
        /// <returns>ガジェットの完全名前空間名</returns>
        public string GetGadgetClassName()
        {
            //自クラスの完全名前空間名を返す。
            return typeof(LaptopHelpCenterGadget).FullName;
        }

        /// <summary>
        /// ガジェットのサムネイルイメージを返す
        /// </summary>
        /// <returns>ガジェットのサムネイルイメージ</returns>
        public FrameworkElement GetGadgetImage()
        {
            // This 1 by 1 instance exists only to resolve the resource. FindResource throws if the
            // key is absent, while a value that is not a BitmapImage leaves the Image without a
            // source.
            LaptopHelpCenterGadget g = new LaptopHelpCenterGadget(null,1,1);
            BitmapImage ii =
                g.FindResource("Laptop Help Center") as BitmapImage;

            return new Image()
            {
                Source = ii
            };
        }

        /// <summary>
        /// ガジェットが使える状態かを返す。falseの場合、ガジェットが作成できない
        /// 状態であることを示す。IGadgetFactoryのインスタンス自体は作成される。
        /// またGetDisplayNameは呼び出される。
        /// </summary>
        /// <returns>使用可能:true</returns>
        public bool IsAvailable()
        {
            return true;
        }

        /// <summary>
        /// ワークスペースが表示される直前に呼び出される
        /// デフォルトの動作ではIsAvailableがfalseを返した場合、ガジェットは
        /// 非表示になる。このメソッドをオーバーライドすれば、ガジェットごとの
        /// 固有処理をすることができる。
        /// </summary>
        /// <param name="board">ワークスペースの情報</param>
        public void OnDisplay(IBulletinBoard board)
        {

        }
    }
}
