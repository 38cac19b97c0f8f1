/*
 * Supplies the board framework with the caption gadget. A new placement and a restored one both
 * construct BoardCaptionGadget, and differ only in whether a saved XML element is passed. The
 * thumbnail is an image resource that a temporary instance looks up. The factory keeps no state
 * between calls, always reports itself as available and does nothing when the workspace is about
 * to be shown.
 */
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;

namespace BoardCaptionGadget
{
    /// <summary>
    /// このクラスはガジェットのフレームワーク側が自動的に生成して
    /// ボードに登録するために使うクラスです。
    /// </summary>
    public class BoardCaptionGadgetFactory : IGadgetFactory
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
            // A null element means no saved data reaches the gadget; the board's width and height
            // are passed on unchanged, and the parameter argument is not used.
            BoardCaptionGadget g = new BoardCaptionGadget(null, defaultWidth, defaultHeight);
            return g;
        }

        /// <summary>
        /// ガジェットの正式名称を返す
        /// </summary>
        /// <returns>ガジェットの正式名称</returns>
        public string GetDisplayName()
        {
            // The display name is a literal rather than a resource, so it does not change with the
            // display language.
            return "SOLVIMEX Board";
        }

        /// <summary>
        /// ガジェットの完全名前空間名を返す
        /// </summary>
        /// <returns>ガジェットの完全名前空間名</returns>
        public string GetGadgetClassName()
        {
            //自クラスの完全名前空間名を返す。
            return typeof(BoardCaptionGadget).FullName;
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
            // The saved element and the board-supplied size go to the same constructor used for
            // new gadgets, so restoring is handled inside the gadget; xmlFilePath is not used
            // here.
            BoardCaptionGadget g = new BoardCaptionGadget(xmlElement, width, height);

            return g;

        }

        /// <summary>
        /// ガジェットのサムネイルイメージを返す
        /// </summary>
        /// <returns>ガジェットのサムネイルイメージ</returns>
        public FrameworkElement GetGadgetImage()
        {
            // This 1 by 1 instance exists only so that FindResource can search that gadget's
            // resource scope; it is never placed on a board.
            BoardCaptionGadget g = new BoardCaptionGadget(null,1,1);
            // FindResource throws when the key is not found, while a value that is not a
            // BitmapImage becomes null through the as cast and leaves the returned Image with no
            // source.
            BitmapImage ii =
                g.FindResource("SOLVIMEX Board Label") as BitmapImage;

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
        public void OnDisplay(BulletinBoard.GadgetV1.IBulletinBoard board)
        {

        }
    }
}
