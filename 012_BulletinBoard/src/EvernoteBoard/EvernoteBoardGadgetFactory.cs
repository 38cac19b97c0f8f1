/*
 * Gadget factory for the Evernote board that only supports restoring a saved board. Deserialize
 * looks up the matching cache with EvernoteBoardMain.FindCache and passes the same XML element to
 * the new EvernoteBoardGadget. CreateGadget and GetGadgetImage throw NotSupportedException, so
 * callers must not build a fresh board or request a preview image through this factory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Xml.Linq;

using BulletinBoard.Gadget;
using EvernoteLib;

namespace BulletinBoard.EvernoteBoard
{
    internal class EvernoteBoardGadgetFactory : IGadgetFactory
    {
        public BulletinBoard.Gadget.IGadget CreateGadget(double defaultWidth, double defaultHeight, BulletinBoard.Gadget.IGadgetStorage storage, object parameter)
        {
            throw new NotSupportedException();
        }
        public BulletinBoard.Gadget.IGadget Deserialize(XElement xmlElement, BulletinBoard.Gadget.IGadgetStorage storage, double width, double height)
        {
            MyDebug.WriteLine("EvernoteBoardGadgetFactory.Deserialize");
            EvernoteBoardGadget gadget = new EvernoteBoardGadget(EvernoteBoardMain.FindCache(xmlElement), xmlElement);
            return gadget;
        }
        public string GetDisplayName()
        {
            return App.GetResourceString("EVERNOTE_BOARD");
        }
        public string GetGadgetClassName()
        {
            // The class name comes from the gadget type, so it gives "EvernoteBoardGadget" and
            // follows any rename of that class.
            return typeof(EvernoteBoardGadget).Name;
        }
        public FrameworkElement GetGadgetImage()
        {
            throw new NotSupportedException();
        }
        public bool IsAvailable()
        {
            // Always true here; this factory does no availability check of its own.
            return true;
        }
        /// <summary>
        /// Displaying the board needs no extra work from this factory, so the body is empty.
        /// </summary>
        public void OnDisplay(BulletinBoard.Gadget.IBulletinBoard board)
        {
        }
    }
}
