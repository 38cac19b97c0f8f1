/*
 * Enumerations shared by the board and its gadgets: how a gadget may be resized, which edge or
 * corner a resize drags, and how a gadget's errors are reported.
 */
using System.Resources;

namespace BulletinBoard.GadgetV1
{
    public enum ResizeType
    {
        None,
        Resiable,
        Scalable
    }

    public enum ResizeEdge
    {
        None = 0,
        Left = 1,
        Right = 2,
        Bottom = 3,
        Top = 4,
        TopLeft = 5,
        TopRight = 6,
        BottomLeft = 7,
        BottomRight = 8,
        Corner = 9
    }

    public enum GadgetExceptionType
    {
        Silent,
        GenericMessage,
        SpecificMessage
    }
}
