/*
 * Lets a gadget refuse a drag, or fill in by ref the drag's data object and allowed effects.
 */
using System.Collections.Generic;
using System.Windows;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetDragDrop
    {
        bool CanDrag();
        void GetDragDropDataObject(List<IGadget> otherSelectedGadgets, ref object dataObject, ref int allowedEffects);
    }
}
