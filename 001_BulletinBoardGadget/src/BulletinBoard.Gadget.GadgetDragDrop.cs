/*
 * Contract a gadget implements to allow dragging and to supply its drag data and allowed effects.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace BulletinBoard.Gadget
{
	public interface IGadgetDragDrop
	{
		bool CanDrag();
		void GetDragDropDataObject( List<IGadget> otherSelectedGadgets, ref object dataObject, ref int allowedEffects );
	}
}
