/*
 * Lets a gadget report whether it has a label and give the label's text.
 */
using System;

namespace BulletinBoard.GadgetV1
{
    public interface IGadgetLabel
    {
        bool			HasLabel();
        String			GetLabel();
    }
}
