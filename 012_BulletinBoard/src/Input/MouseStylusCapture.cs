using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Input
{
    /// <summary>
    /// Captures the mouse or, for touch, the stylus to an element. The state can be pushed before
    /// something that takes the capture away (a drag and drop) and popped to capture again.
    /// </summary>
    static class MouseStylusCapture
    {
        class State
        {
            public IInputElement MouseCaptured;
            public IInputElement StylusCaptured;
        }

        static readonly Stack<State> _states = new Stack<State>();

        public static bool IsStylusCaptured
        {
            get { return Stylus.Captured != null; }
        }

        public static void Capture(IInputElement element, bool isMouse)
        {
            if (isMouse)
            {
                Mouse.Capture(element);
            }
            else
            {
                Stylus.Capture(element);
            }
        }

        public static void ReleaseCapture(bool isMouse)
        {
            Capture(null, isMouse);
        }

        public static void PushState()
        {
            _states.Push(new State { MouseCaptured = Mouse.Captured, StylusCaptured = Stylus.Captured });
        }

        /// <summary>
        /// Captures again what was captured at the last PushState.
        /// </summary>
        public static void PopState()
        {
            if (0 < _states.Count)
            {
                State state = _states.Pop();
                if (state.StylusCaptured != null)
                {
                    Stylus.Capture(state.StylusCaptured);
                }
                if (state.MouseCaptured != null)
                {
                    Mouse.Capture(state.MouseCaptured);
                }
            }
        }

        /// <summary>
        /// Forgets the pushed states without capturing.
        /// </summary>
        public static void ClearState()
        {
            _states.Clear();
        }
    }
}
