/*
 * Contract that each clock face implements, so ClockGadgetControl can redraw whichever face it is
 * currently showing.
 */
namespace ClockGadget
{
    using System;
    interface IClockStyle
    {
        /// <summary>
        /// Receives the time already converted to the gadget's time zone, together with the clock
        /// name to display.
        /// </summary>
        void forwordHands(DateTime t, string n);
    }
}
