namespace BulletinBoard.GadgetV1
{
    /// <summary>
    /// Host-only gadget controls.
    /// </summary>
    public interface IGadgetInternal
    {
        /// <summary>
        /// Turns editing on or off for a gadget.
        /// </summary>
        void SetEditable(bool editable);
        bool IsBottomMost(); // gadgets, which return ture, are always treated as if they were at the bottom of the gadget's z-order
    }
}
