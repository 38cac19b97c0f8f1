/*
 * Creates and restores clipping gadgets whose image is kept as a PNG file under one fixed name in
 * the gadget's storage. CreateGadget encodes the passed bitmap, writes it to storage, then reloads
 * it from that file, so the gadget holds the stored copy and its path. DeserializeClippingGadget
 * rebuilds the same parameter object from XML text elements plus that file. OnRestoreFileMoved
 * renames a restored image back to the fixed name so both paths can find it. Both paths cast the
 * storage to GadgetStorage to get a file path or to rename.
 */
using BulletinBoard.Gadget;
using BulletinBoard.Share;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace BulletinBoard.Clipping
{
    /// <summary>
    /// Holds the data a ClippingGadget is built from; ImageFilePath is set only after the image has
    /// been written to storage.
    /// </summary>
    class ClippingGadgetCreateParam
    {
        public BitmapSource Image;
        public string Url;
        public string Title;
        public DateTime DateTime;

        public string ImageFilePath;
    }

    class ClippingGadgetFactory : BulletinBoard.Gadget.IGadgetFactory
    {
        internal const string CLIPPING_ELEMENT = "Clipping";
        /// <summary>
        /// The single file name used for every read, write and rename of the clip image below.
        /// </summary>
        internal const string IMAGE_FILE_NAME = "clip.png";
        internal const string URL_ELEMENT = "Url";
        internal const string TITLE_ELEMENT = "Title";
        internal const string DATETIME_ELEMENT = "DateTime";

        /// <summary>
        /// parameter must be a ClippingGadgetCreateParam and storage a GadgetStorage, or the casts
        /// throw InvalidCastException.
        /// </summary>
        public IGadget CreateGadget(double defaultWidth, double defaultHeight, IGadgetStorage storage, object parameter)
        {
            // クリップ
            var param = (ClippingGadgetCreateParam)parameter;
            var gadgetStorage = (GadgetStorage)storage;
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            BitmapSource image = param.Image;
            encoder.Frames.Add(BitmapFrame.Create(image));
            MemoryStream memoryStream = new MemoryStream();
            encoder.Save(memoryStream);

            // Save leaves the stream at its end; rewinding lets storage.Create read the PNG from
            // its first byte.
            memoryStream.Seek(0, SeekOrigin.Begin);
            storage.Create(IMAGE_FILE_NAME, memoryStream);

            // 保存したファイルから画像を読み直す
            param.Image = null;
            using (Stream s = storage.OpenRead(IMAGE_FILE_NAME))
            {
                param.Image = WpfUtility.CreateBitmapSoruceFromStream(s);
                param.ImageFilePath = gadgetStorage.GetPath(IMAGE_FILE_NAME);
            }

            return new ClippingGadget(param, defaultWidth, defaultHeight);
        }

        public IGadget Deserialize(XElement xmlElement, IGadgetStorage storage, double width, double height)
        {
            return DeserializeClippingGadget(xmlElement, storage, width, height);
        }
        /// <summary>
        /// A missing Clipping element reads as false, so only elements that explicitly carry it
        /// count as clippings.
        /// </summary>
        public static bool IsClippingGadget(XElement xmlElement)
        {
            return xmlElement.ReadElementBool(CLIPPING_ELEMENT, false);
        }

        public static ClippingGadget DeserializeClippingGadget(XElement xmlElement, IGadgetStorage storage,
            double width, double height)
        {
            var param = new ClippingGadgetCreateParam();
            param.Url = xmlElement.ReadElementText(URL_ELEMENT);
            param.Title = xmlElement.ReadElementText(TITLE_ELEMENT);
            // The text is parsed as the Int64 form taken by DateTime.FromBinary; an empty or
            // missing element leaves DateTime at its default, and non-numeric text makes
            // long.Parse throw.
            var dateTimeString = xmlElement.ReadElementText(DATETIME_ELEMENT);
            if (!string.IsNullOrEmpty(dateTimeString))
            {
                long dateBinary = long.Parse(dateTimeString);
                param.DateTime = DateTime.FromBinary(dateBinary);
            }

            // Relies on the image being named IMAGE_FILE_NAME, which OnRestoreFileMoved ensures
            // for restored files.
            using (Stream s = storage.OpenRead(IMAGE_FILE_NAME))
            {
                param.Image = WpfUtility.CreateBitmapSoruceFromStream(s);
            }

            var gadgetStorage = (GadgetStorage)storage;
            param.ImageFilePath = gadgetStorage.GetPath(IMAGE_FILE_NAME);

            return new ClippingGadget(param, width, height);
        }

        public static void OnRestoreFileMoved(XElement xmlElement, IGadgetStorage storage, string fileName)
        {
            MyDebug.WriteLine("OnRestoreFileMoved [{0}]", fileName);
            // Compare is case-insensitive, so a file named CLIP.PNG is left alone; any other name
            // is renamed and the element's file child is rewritten to match.
            if (string.Compare(fileName, IMAGE_FILE_NAME, true) != 0)
            {
                MyDebug.WriteLine(" rename to [{0}]", IMAGE_FILE_NAME);
                ((GadgetStorage)storage).Rename(fileName, IMAGE_FILE_NAME);
                xmlElement.WriteElement("file", IMAGE_FILE_NAME);
            }
        }

        public string GetDisplayName()
        {
            return "ClippingGadget";
        }

        public string GetGadgetClassName()
        {
            return ClippingGadget.GetClassName();
        }

        public System.Windows.FrameworkElement GetGadgetImage()
        {
            return null;
        }

        public bool IsAvailable()
        {
            return true;
        }

        public void OnDisplay(IBulletinBoard board)
        {
        }
    }
}
