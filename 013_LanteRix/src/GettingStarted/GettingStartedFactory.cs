/*
 * Factory the board uses for GettingStarted gadgets. New gadgets get a null XML element and the
 * default size, while restored ones get the saved element and size. The palette image is read from
 * the gadget's "gs" resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BulletinBoard.GadgetV1;
using System.Xml;

namespace GettingStarted
{
    public class GettingStartedFactory : IGadgetFactory
    {
        /// <summary>
        /// ガジェットのインスタンス（オブジェクト）を生成します。
        /// ボードからガジェットが追加されるときやファイルから読み込んだ場合に呼ばれます。
        /// </summary>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, object parameter) {
            // The creation parameter is not used, and passing null for the XML element is how the
            // gadget is built without saved data.
            GettingStarted gadget = new GettingStarted(null, defaultWidth , defaultHeight );
            return gadget;
        }

        public string GetDisplayName() {
            return "Getting Started";
        }

        public String GetGadgetClassName() {
            return typeof(GettingStarted).FullName;
        }

		public IGadget Deserialize(XmlElement xmlElement, string xmlFilePath, double width, double height) {
			return new GettingStarted(xmlElement, width, height);
		}

		public System.Windows.FrameworkElement GetGadgetImage() {
            // This 1x1 instance exists only to reach its resources; if "gs" is missing or is not a
            // BitmapImage, the Image gets no source.
            GettingStarted gs = new GettingStarted(null, 1, 1);
			BitmapImage image = gs.FindResource("gs") as BitmapImage;
			return new Image() { Source = image };
		}

		public bool IsAvailable() {
			return true;
		}

		public void OnDisplay(IBulletinBoard board) {
		}

    }
}
