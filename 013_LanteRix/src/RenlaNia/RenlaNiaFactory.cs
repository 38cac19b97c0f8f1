using System;
using BulletinBoard.Gadget;
using System.Windows;

namespace RenlaNia
{
    /// <summary>
    /// Factory for the RenlaNia panel. Both creation paths build a GarlaLin_Gadget and differ
    /// only in the path given to its constructor.
    /// </summary>
    class RenlaNiaFactory : IGadgetFactory
    {
        /// <summary>
        /// ワークスペースに新規にガジェットを生成するときに呼び出される。
        /// ここでインスタンスを生成して返す。
        /// </summary>
        /// <param name="defaultWidth">ガジェットの幅(pixel)</param>
        /// <param name="defaultHeight">ガジェットの高さ(pixel)</param>
        /// <param name="storage">ガジェットのストレージ</param>
        /// <param name="parameter">パラメータ</param>
        /// <returns>ガジェット</returns>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
        {
            // A new panel has no saved settings, so the constructor receives null as its path.
            GarlaLin_Gadget g = new GarlaLin_Gadget(null);
            g.Width = defaultWidth;
            g.Height = defaultHeight;

            return g;
        }

        /// <summary>
        /// ワークスペースにガジェットを配置し直すときに呼び出される。
        /// 引数のxmlElementからインスタンスを生成して返す。
        /// </summary>
        /// <param name="xmlElement">保存されたガジェットの情報</param>
        /// <param name="storage">ガジェットのストレージ</param>
        /// <param name="width">ガジェットの幅</param>
        /// <param name="height">ガジェットの高さ</param>
        /// <returns>ガジェット</returns>
        public IGadget Deserialize(System.Xml.Linq.XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            //保存した情報がなければ、空のガジェットを作る
            String url = null;
            System.Xml.Linq.XElement tmpElm;
            // Saved settings may lack an XmlPath child. Then url stays null and the panel is
            // restored like a newly created one.
            tmpElm = xmlElement.Element(System.Xml.Linq.XName.Get("XmlPath"));
            if (tmpElm != null)
            {
                url = tmpElm.Value;
            }
            GarlaLin_Gadget g = new GarlaLin_Gadget(url);
            // The size always comes from the host's arguments, never from the saved XML.
            g.Width = width;
            g.Height = height;

            return g;
        }

        /// <summary>
        /// ガジェットの正式名称を返す
        /// </summary>
        /// <returns>ガジェットの正式名称</returns>
        public string GetDisplayName()
        {
            return "RenlaNia";
        }

        /// <summary>
        /// ガジェットの完全名前空間名を返す
        /// </summary>
        /// <returns>ガジェットの完全名前空間名</returns>
        public string GetGadgetClassName()
        {
            //自クラスの完全名前空間名を返す。
            return typeof(GarlaLin_Gadget).FullName;
        }

        /// <summary>
        /// ガジェットのサムネイルイメージを返す
        /// </summary>
        /// <returns>ガジェットのサムネイルイメージ</returns>
        public FrameworkElement GetGadgetImage()
        {
            // Returning null means this panel supplies no preview image.
            return null;
        }

        /// <summary>
        /// ガジェットが使える状態かを返す。falseの場合、ガジェットが作成できない
        /// 状態であることを示す。IGadgetFactoryのインスタンス自体は作成される。
        /// またGetDisplayNameは呼び出される。
        /// </summary>
        /// <returns>使用可能:true</returns>
        public bool IsAvailable()
        {
            // Always true, so the default hiding in OnDisplay never applies to this panel.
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
