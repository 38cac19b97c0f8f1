/*
 * Opens a keyboard edit window for a gadget once a software keyboard is running on the primary
 * display. EditMode starts at most one background thread at a time under a lock, and ThreadProc
 * runs the preparation checks off the UI thread. When they pass, ThreadProc marshals StartEditMode
 * to the dispatcher. StartEditMode detaches the gadget's element from its canvas, hands it to
 * VegaEditWindow, then restores visibility and reattaches it. The static _thread and
 * _edittingGadget are cleared when the thread ends, which lets the next EditMode call proceed.
 */
using BulletinBoard.Gadget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace BulletinBoard.Vega
{
    class VegaEditMode
    {
        /// <summary>
        /// 50 tries at 100 ms each wait about 5 seconds at most for the keyboard window.
        /// </summary>
        const int FIND_WINDOW_RETRY = 50;
        const int FIND_WINDOW_INTERVAL = 100;

        /// <summary>
        /// This is non-null while a preparation thread is in progress; EditMode ignores new
        /// requests during that time.
        /// </summary>
        static Thread _thread;
        static GadgetBase _edittingGadget;
        static object lockable = new object();

        /// <summary>
        /// Returns true only when the home setting is on, the keyboard is installed and not yet
        /// running, and its launched window is found on the primary display. Every other path,
        /// including an exception, returns false.
        /// </summary>
        private static bool PrepareEditMode(GadgetBase gadgetBase)
        {
            try
            {
                if (!VegaSettings.IsHome)
                {
                    return false;
                }

                if (!SwKeyboard.IsInstalled())
                {
                    MyDebug.WriteLine("EditMode: SWKB is not installed");
                    return false;
                }

                // A keyboard that is already running is not reused, so edit mode does not start.
                if (SwKeyboard.IsRunning())
                {
                    MyDebug.WriteLine("EditMode: SWKB is running");
                    return false;
                }

                SwKeyboard.Launch();

                Rect rect = Rect.Empty;
                // Example: if the window appears on the fourth poll (i = 3), three sleeps have
                // passed, about 300 ms.
                for (int i = 0; i < FIND_WINDOW_RETRY; i++)
                {
                    rect = SwKeyboard.GetSwkbRect();
                    if (rect != Rect.Empty)
                    {
                        MyDebug.WriteLine("IsRunning [{0}] found [{1}]", i, rect);
                        break;
                    }
                    MyDebug.WriteLine("IsRunning [{0}] not found", i);
                    Interop.Sleep(FIND_WINDOW_INTERVAL);
                }

                if (rect == Rect.Empty)
                {
                    MyDebug.WriteLine("EditMode: SWKB is not found");
                    return false;
                }

                if (!SwKeyboard.IsOnPrimaryDisplay(rect))
                {
                    MyDebug.WriteLine("EditMode: SWKB is not on primary display");

                    // A selected gadget keeps the keyboard until it is deselected; otherwise the
                    // keyboard is closed at once.
                    if (gadgetBase.IsSelected)
                    {
                        gadgetBase.Deselected += gadgetBase_Deselected;
                    }
                    else
                    {
                        MyDebug.WriteLine("PrepareEditMode: not selected. hide SWKB");
                        SwKeyboard.Close();
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
                return false;
            }

            return true;
        }

        static void gadgetBase_Deselected(GadgetBase obj)
        {
            MyDebug.WriteLine("VegaEditWindow.Deselected: hide SWKB");
            SwKeyboard.Close();
            // The handler unsubscribes itself, so it runs once for each subscription.
            obj.Deselected -= gadgetBase_Deselected;
        }

        private static void ThreadProc()
        {
            try
            {
                if (PrepareEditMode(_edittingGadget))
                {
                    // Dispatcher.Invoke is synchronous, so the finally block clears the shared
                    // state only after StartEditMode returns.
                    App.Current.Dispatcher.Invoke(new Action<GadgetBase>(StartEditMode), _edittingGadget);
                }
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            finally
            {
                // Resetting the state lets the next EditMode call start a new thread.
                _edittingGadget = null;
                _thread = null;
            }
        }

        private static void StartEditMode(GadgetBase gadgetBase)
        {
            try
            {
                MyDebug.WriteLine("StartEditMode: [{0}]", gadgetBase);

                // The focused element is captured before the element is moved, so the edit window
                // receives it.
                IInputElement current = Keyboard.FocusedElement;
                // A WPF element can have only one parent, so it must leave the canvas before the
                // edit window can host it.
                gadgetBase.scaleCanvas.Children.Remove(gadgetBase.GadgetElement);

                VegaEditWindow editWindow = new VegaEditWindow();
                gadgetBase.Visibility = Visibility.Hidden;
                editWindow.ShowEditWindow(LocalApp.GetMainWindow(), gadgetBase.Gadget as IGadgetKeyboardEdittable, gadgetBase.GadgetElement, current);
                gadgetBase.scaleCanvas.Children.Add(gadgetBase.GadgetElement);
            }
            catch (Exception e)
            {
                MyDebug.WriteLine(e);
            }
            finally
            {
                gadgetBase.Visibility = Visibility.Visible;
                // The element is added back only if it is missing, because adding it twice would
                // throw.
                if (!gadgetBase.scaleCanvas.Children.Contains(gadgetBase.GadgetElement))
                {
                    gadgetBase.scaleCanvas.Children.Add(gadgetBase.GadgetElement);
                }

                MyDebug.WriteLine("StartEditMode: End - [{0}]", gadgetBase);
            }
        }

        public static void EditMode(GadgetBase gadgetBase)
        {
            MyDebug.WriteLine("EditMode: [{0}]", gadgetBase);

            lock (lockable)
            {
                MyDebug.WriteLine("EditMode: [{0}] enter lock", gadgetBase);
                // A request made while a thread exists is dropped, not queued.
                if (_thread == null)
                {
                    _thread = new Thread(new ThreadStart(ThreadProc));
                }
                else
                {
                    MyDebug.WriteLine("EditMode: [{0}] cancel", gadgetBase);
                    return;
                }

                // The gadget is assigned before Start, so ThreadProc reads it.
                _edittingGadget = gadgetBase;
                _thread.Start();

                MyDebug.WriteLine("EditMode: [{0}] leave lock", gadgetBase);
            }
        }

    }
}
