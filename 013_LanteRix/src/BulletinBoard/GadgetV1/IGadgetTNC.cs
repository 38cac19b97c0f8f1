/*
 * Two yes-or-no queries a gadget answers: IsTNC and IsVolatile.
 */
namespace BulletinBoard.GadgetV1
{
    public interface IGadgetTNC
    {
        bool IsTNC();
        bool IsVolatile();
    }
}
