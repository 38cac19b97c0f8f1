/*
 * Adapts a GadgetV1 gadget to the newer BulletinBoard.Gadget.IGadget interface. The element, class
 * name, size, width resizing, resize type, rotation, serializable flag and lifecycle calls are
 * forwarded to the wrapped gadget. Tooltips, dragging, height resizing, double-click and
 * serialization are answered here without it. OnPinned hands the gadget the V1 board given to the
 * constructor, not the board it receives.
 */
using System;
using BulletinBoard.Gadget;
using BulletinBoard.GadgetV1;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace RenlaNia
{
    class IGadgetWrapper : BulletinBoard.Gadget.IGadget
    {
        private BulletinBoard.GadgetV1.IGadget _gadget;
        private BulletinBoard.GadgetV1.IBulletinBoard _board;

        public IGadgetWrapper(BulletinBoard.GadgetV1.IGadget gadget, BulletinBoard.GadgetV1.IBulletinBoard board)
        {
            _gadget = gadget;
            _board = board;
        }


        public string GetDebugString()
        {
            return "IGadgetWrapper";
        }

        public string GetDescription()
        {
            return "IGadgetWrapper";
        }

        public System.Windows.FrameworkElement GetFrameworkElement()
        {
            return _gadget.GetFrameworkElement();
        }

        public string GetGadgetClassName()
        {
            return _gadget.GetGadgetClassName();
        }

        public Size GetSize()
        {
            return _gadget.GetSize();
        }

        public string GetTooltipText()
        {
            // HasTooltip returns false, so a caller that checks it first never reaches this throw.
            throw new NotImplementedException();
        }

        public bool HasTooltip()
        {
            return false;
        }

        public bool IsDraggable(System.Windows.Point pointOnGadget)
        {
            return false;
        }

        public bool IsHeightResizable()
        {
            // Height resizing is reported as off whatever the wrapped gadget says, while width
            // resizing is taken from it.
            return false;
        }

        /// <summary>
        /// The two ResizeType enums number None, Resiable and Scalable alike.
        /// </summary>
        public BulletinBoard.Gadget.ResizeType IsResizable()
        {
            return (BulletinBoard.Gadget.ResizeType)_gadget.IsResizable();
        }

        public bool IsRotatable()
        {
            return _gadget.IsRotatable();
        }

        public bool IsSerializable()
        {
            return _gadget.IsSerializable();
        }

        public bool IsWidthResizable()
        {
            return _gadget.IsWidthResizable();
        }

        public void OnDestroy()
        {
            _gadget.OnDestroy();
        }

        /// <summary>
        /// Double-clicks are not passed to the wrapped gadget.
        /// </summary>
        public void OnDoubleClick(System.Windows.Point pointOnGadget)
        {
        }

        public void OnPinned(BulletinBoard.Gadget.IBulletinBoard board)
        {
            // The incoming board is ignored because the wrapped gadget accepts only the V1 board
            // interface.
            _gadget.OnPinned(this._board);
        }

        public void OnUnpinned()
        {
            _gadget.OnUnpinned();
        }

        /// <summary>
        /// Writes nothing to xmlElement or storage, even when IsSerializable returns true.
        /// </summary>
        public void Serialize(System.Xml.Linq.XElement xmlElement, BulletinBoard.Gadget.IGadgetStorage storage)
        {
        }

        public void SetSize(Size size, BulletinBoard.Gadget.ResizeEdge edge)
        {
            // The incoming edge is not translated; the wrapped gadget always receives
            // ResizeEdge.None with the new size.
            BulletinBoard.GadgetV1.ResizeEdge arg_edge = BulletinBoard.GadgetV1.ResizeEdge.None;
            _gadget.SetSize(size, arg_edge);
        }
    }
}
