using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;

namespace IconGadget
{
    /// <summary>
    /// このクラスはガジェットのフレームワーク側が自動的に生成して
    /// ボードに登録するために使うクラスです。
    /// </summary>
    public class IconGadget7Factory : IGadgetFactory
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
            // Uses the XML constructor with no element, so _global is still created for a new
            // icon.
            IconGadget7 g = new IconGadget7((XmlElement)null, defaultWidth, defaultHeight);
            return g;
        }

        /// <summary>
        /// ガジェットの正式名称を返す
        /// </summary>
        /// <returns>ガジェットの正式名称</returns>
        public string GetDisplayName()
        {
            return "Affiliate Icon3";
        }

        /// <summary>
        /// ガジェットの完全名前空間名を返す
        /// </summary>
        /// <returns>ガジェットの完全名前空間名</returns>
        public string GetGadgetClassName()
        {
            //自クラスの完全名前空間名を返す。
            return typeof(IconGadget7).FullName;
        }

        /// <summary>
        /// ワークスペースにガジェットを配置し直すときに呼び出される。
        /// 引数のxmlElementからガジェットのインスタンスを生成して返す。
        /// </summary>
        /// <returns>ガジェット</returns>
        /// <param name="xmlElement"></param>
        /// <param name="xmlFilePath"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height)
        {
            // The saved element and size go straight to the constructor.
            IconGadget7 g = new IconGadget7(xmlElement, width, height);

            return g;

        }

        /// <summary>
        /// ガジェットのサムネイルイメージを返す
        /// </summary>
        /// <returns>ガジェットのサムネイルイメージ</returns>
        public FrameworkElement GetGadgetImage()
        {
            // The preview comes from an IconGadget instance's "Affiliate Link2" resource. A
            // missing key makes FindResource throw.
            IconGadget g = new IconGadget(1, 1);
            BitmapImage ii =
                g.FindResource("Affiliate Link2") as BitmapImage;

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
            // Always true, so the default hiding in OnDisplay never applies.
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
