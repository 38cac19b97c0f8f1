using System;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace BulletinBoard.GadgetV1
{
    /// <summary>
    /// The contract every gadget on the board implements. Its lifetime runs from OnPinned to
    /// OnUnpinned or OnDestroy.
    /// </summary>
    public interface IGadget
    {
        FrameworkElement	GetFrameworkElement();
        String				GetGadgetClassName();
        void				OnDoubleClick(MouseButtonEventArgs e); // this is invoked when user double-clicked on the gadget. IGadget can do any animation or so.

        /// <summary>
        /// The width and height flags are separate, so a gadget can be resizable along one axis
        /// only.
        /// </summary>
        bool				IsWidthResizable();
        bool				IsHeightResizable();
        ResizeType			IsResizable(); // this is invoked once for each gadget.

        bool				IsRotatable(); // if it returns false, user cannot rotate the gadget.

        // The following 2 methods are used when the user moves the mouse cursor over a gadget.
        bool				HasTooltip();
        String				GetTooltipText();

        /// <summary>
        /// The point is in gadget coordinates, so a gadget can allow dragging from only part of its
        /// surface.
        /// </summary>
        bool				IsDraggable(Point pointOnGadget); // if it returns false, user cannot drag the gadget.
        /// <summary>
        /// When this returns false, Serialize is not expected to be called.
        /// </summary>
        bool				IsSerializable();
        /// <summary>
        /// The file path is passed so the gadget can place related files next to the board XML.
        /// </summary>
        void				Serialize(XmlElement xmlElement, String xmlFilePath);

        void				OnPinned(IBulletinBoard board);		// initialization
        void				OnUnpinned();	// gadget will never be used after this call
        void				OnDestroy();	// graceful destruction of the gadget by system shutdown

        /// <summary>
        /// The gadget's current size.
        /// </summary>
        Size				GetSize();
        void				SetSize(Size size, ResizeEdge edge); // If the gadget is scalable, the caller will not invoke this method.
    }
}
